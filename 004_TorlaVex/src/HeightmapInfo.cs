/*
 * Stores a grid of terrain heights and normals, centred on the origin in X and Z, and samples them
 * at world positions by bilinear interpolation. HeightMapInfoReader rebuilds the grid from content
 * data. It reads the scale, the two grid sizes, every height and then every normal in the same
 * index order. Callers should check IsOnHeightmap before GetHeightAndNormal, because sampling
 * reads the grid cell to the right and below the one that holds the point.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace TorlaVex
{
    public class HeightMapInfo 
    {
        private float terrainScale;
        private float[,] heights;
        private Vector3[,] normals;

        private Vector3 heightmapPosition;

        private float heightmapWidth;
        private float heightmapHeight;

        /// <summary>
        /// The world extent is the number of gaps between samples times the scale. For example,
        /// with 257 samples and a scale of 4, the width is 1024 and the corner X is -512, so the
        /// grid is centred on the origin. The corner's Y stays 0.
        /// </summary>
        public HeightMapInfo( float[,] heights, Vector3[,] normals, float terrainScale )
        {
            if ( heights == null )
                throw new ArgumentNullException( "heights" );
            if ( normals == null )
                throw new ArgumentNullException( "normals" );

            this.terrainScale = terrainScale;

            this.heights = heights;
            this.normals = normals;

            heightmapWidth = (heights.GetLength( 0 ) - 1) * terrainScale;
            heightmapHeight = (heights.GetLength( 1 ) - 1) * terrainScale;

            heightmapPosition.X = -(heights.GetLength( 0 ) - 1) / 2.0f * terrainScale;
            heightmapPosition.Z = -(heights.GetLength( 1 ) - 1) / 2.0f * terrainScale;
        }

        /// <summary>
        /// The comparisons are strict, so a point exactly on the border counts as off the map. This
        /// keeps the cell index at most length − 2, which the sampler needs.
        /// </summary>
        public bool IsOnHeightmap( Vector3 position )
        {
            Vector3 positionOnHeightmap = position - heightmapPosition;

            return ( positionOnHeightmap.X > 0 &&
                positionOnHeightmap.X < heightmapWidth &&
                positionOnHeightmap.Z > 0 &&
                positionOnHeightmap.Z < heightmapHeight );

        }

        /// <summary>
        /// Moves the position into grid space, then splits it into a cell index and a fraction
        /// within that cell. For example, with a scale of 4 and a local X of 10, x is 2 and
        /// xNormalized is (10 % 4) / 4 = 0.5. Columns 2 and 3 are blended equally, first along X on
        /// both rows, then along Z.
        /// </summary>
        public void GetHeightAndNormal( Vector3 position, out float height,
                                                         out Vector3 normal )
        {
            position -= heightmapPosition;

            int x = (int)(position.X / terrainScale);
            int z = (int)(position.Z / terrainScale);

            float xNormalized = (position.X % terrainScale) / terrainScale;
            float zNormalized = (position.Z % terrainScale) / terrainScale;

            float topHeight = MathHelper.Lerp( heights[x, z], heights[x + 1, z], xNormalized );
            float bottomHeight = MathHelper.Lerp( heights[x, z + 1], heights[x + 1, z + 1],
                                                  xNormalized );

            height = MathHelper.Lerp( topHeight, bottomHeight, zNormalized );

            Vector3 topNormal = Vector3.Lerp( normals[x, z], normals[x + 1, z], xNormalized );
            Vector3 bottomNormal = Vector3.Lerp( normals[x, z + 1], normals[x + 1, z + 1],
                                                 xNormalized );
            normal = Vector3.Lerp( topNormal, bottomNormal, zNormalized );
            // Blending unit normals gives a vector shorter than unit length, so it is rescaled
            // here.
            normal.Normalize( );
        }

        public float HeightmapWidth
        {
            get
            {
                return heightmapWidth;
            }
        }

        public float HeightmapHeight
        {
            get
            {
                return heightmapHeight;
            }
        }

        public float[,] Heights
        {
            get
            {
                return heights;
            }
        }

        public Vector3[,] Normals
        {
            get
            {
                return normals;
            }
        }
    }

    /// <summary>
    /// The read order here must match how the content was written, or every value after the first
    /// mismatch is misread.
    /// </summary>
    public class HeightMapInfoReader : ContentTypeReader<HeightMapInfo>
    {
        protected override HeightMapInfo Read( ContentReader input,
                                              HeightMapInfo existingInstance )
        {
            // The scale comes first, followed by the two grid sizes, which size both arrays.
            float terrainScale = input.ReadSingle( );
            int length1 = input.ReadInt32( );
            int length2 = input.ReadInt32( );

            float[,] heights = new float[length1, length2];
            Vector3[,] normals = new Vector3[length1, length2];

            // Heights are read with the second index changing fastest. The normals loop below uses
            // the same order.
            for ( int i = 0; i < length1; i++ )
            {
                for ( int j = 0; j < length2; j++ )
                {
                    heights[i, j] = input.ReadSingle( );
                }
            }

            for ( int i = 0; i < length1; i++ )
            {
                for ( int j = 0; j < length2; j++ )
                {
                    normals[i, j] = input.ReadVector3( );
                }
            }

            return new HeightMapInfo( heights, normals, terrainScale );
        }
    }
}
