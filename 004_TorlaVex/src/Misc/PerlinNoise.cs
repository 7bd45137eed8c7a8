/*
 * Builds value noise in one and two dimensions from an integer hash. Each octave doubles the
 * frequency and scales the amplitude by persistence. Hashed lattice values are smoothed with their
 * neighbours and then blended at fractional coordinates by STMaths linear, cosine or cubic
 * interpolation. The Repeated variants crossfade samples taken one period apart, so the output
 * repeats with that period. GenerateNoise evaluates repeating 2D noise only every sampleSize cells
 * from a random offset and fills the cells between by bilinear interpolation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TorlaVex.Misc
{
    public class PerlinNoise
    {
        public static float PerlinNoise_1DRepeated(float x, float t, float persistence, float octaves, STMaths.InterpolationType interpolationType)
        {
            // Folds x into one period, 0 up to t for non-negative x.
            x %= t;


            float noise1D1 = PerlinNoise_1D(x, persistence, octaves, interpolationType);
            float noise1D2 = PerlinNoise_1D(x - t, persistence, octaves, interpolationType);

            // Linear crossfade. At x = 0 only noise1D1 counts, and as x nears t the weight moves
            // to noise1D2, which samples near 0 again. For example, t = 8 and x = 2 give (6a + 2b)
            // / 8.
            return ((t - x) * noise1D1 + (x) * noise1D2) / t;
        }

        public static float PerlinNoise_1D(float x, float persistence, float octaves, STMaths.InterpolationType interpolationType)
        {
            float total = 0;
            
            // octaves is a float, so the loop runs once per whole number below it: 2.5 gives three
            // octaves.
            for(int i = 0; i < octaves; i++)
            {
                // With persistence 0.5 and three octaves, the frequencies are 1, 2, 4 and the
                // weights are 1, 0.5, 0.25.
                float frequency = (float)Math.Pow(2, i);
                float amplitude = (float)Math.Pow(persistence, i);

                total = total + InterpolatedNoise(x * frequency, interpolationType) * amplitude;
            }

            return total;
        }

        private static float Noise(float x)
        {
            // The cast truncates toward zero, so -0.5 and 0.5 both hash lattice point 0.
            return Random((int)x);
        }

        private static float Random(int x)
        {
            x = (x << 13) ^ x;
            // Masking to 31 bits and dividing by 2^30 gives 0 to just under 2, so the result lies
            // in -1..1. The products wrap under C#'s default unchecked arithmetic.
            float retVal = (1.0f - ((x * (x * x * 15731 + 789221) + 1376312589) & 0x7fffffff) / 1073741824.0f);
            return retVal;
        }

        private static float SmoothedNoise(float x)
        {
            // The weights 1/2, 1/4 and 1/4 sum to 1, which keeps the range at -1..1.
            return Noise(x) / 2 + Noise(x - 1) / 4 + Noise(x + 1) / 4;
        }

        private static float Noise_2D(float x, float y)
        {
            // SmoothedNoise_2D calls this with whole-number floats, so the truncation leaves them
            // unchanged.
            return Noise_2D((int)x, (int)y);
        }

        private static float InterpolatedNoise(float x, STMaths.InterpolationType interpolationType)
        {
            int wholePartX = (int)x;
            // For negative x the fraction is negative: -1.25 gives whole part -1 and fraction
            // -0.25.
            float fraction = x - wholePartX;

            float v1 = SmoothedNoise(wholePartX);
            float v2 = SmoothedNoise(wholePartX + 1);

            if (interpolationType == STMaths.InterpolationType.Cubic)
            {
                // Cubic also reads the lattice points on either side of the pair, four points in
                // all.
                float v4 = SmoothedNoise(wholePartX - 1);
                float v3 = SmoothedNoise(wholePartX + 2);
                return STMaths.CubicInterpolate(v4, v1, v2, v3, fraction);
            }
            else if (interpolationType == STMaths.InterpolationType.Linear)
            {
                return STMaths.LinearInterpolate(v1, v2, fraction);
            }
            else if (interpolationType == STMaths.InterpolationType.Cosine)
            {
                return STMaths.CosineInterpolate(v1, v2, fraction);
            }

            // Any other interpolation type yields 0.
            return 0;
        }

        public static float[,] GenerateNoise(int width, int height)
        {
            // Defaults: persistence 0.5, six octaves, a sample every 10 cells and 0.01 noise units
            // per cell.
            float step = .01f;
            int sampleSize = 10;
            return GenerateNoise(width, height, .5f, 6, step, sampleSize);
            
        }
        public static float[,] GenerateNoise(int width, int height, float persistance, int octaves, float step, int sampleSize)
        {
            float start = STMaths.RandomFloat() * 256;

            float[,] noise = new float[width, height];
            // First pass: only cells whose column and row are both multiples of sampleSize are
            // evaluated. The array is indexed as [column, row].
            for (int i = 0; i < height; i += sampleSize)
            {
                for (int j = 0; j < width; j += sampleSize)
                {
                    // The period is width/4 by height/4, using integer division, so width 256
                    // gives 64.
                    float p = PerlinNoise_2DRepeated(j * step + start, i * step + start, width / 4, height / 4, persistance, octaves, STMaths.InterpolationType.Cubic);
                    noise[j, i] = p;
                }
            }

            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    if (j % sampleSize == 0 && i % sampleSize == 0)
                        continue;

                    // Snaps to the sample point at or before this cell. With sampleSize 10, j = 37
                    // gives ssx = 30 and xalpha = 0.7.
                    int ssx = sampleSize * (j / sampleSize);
                    int ssy = sampleSize * (i / sampleSize);

                    float p1 = noise[ssx, ssy];
                    // These corners are always sample points. Past the right and bottom edges they
                    // wrap to column or row 0.
                    int nextX = ssx + sampleSize < width ? ssx + sampleSize : 0;
                    int nextY = ssy + sampleSize < height ? ssy + sampleSize : 0;
                    float p2 = noise[nextX, ssy];
                    float p3 = noise[ssx, nextY];
                    float p4 = noise[nextX, nextY];

                    float xalpha = (float)(j % sampleSize) / sampleSize;
                    float yalpha = (float)(i % sampleSize) / sampleSize;

                    noise[j, i] = STMaths.BilinearInterpolate(p1, p2, p3, p4, xalpha, yalpha);
                }
            }
            return noise;
        }

        public static float PerlinNoise_2DRepeated(float x, float y, float w, float h, float persistence, float octaves, STMaths.InterpolationType interpolationType)
        {
            // The point is folded into one period, where the blend weights below lie in 0..1.
            x %= w;
            y %= h;

            // Samples at the point and at copies shifted back one period in x, in y and in both.
            float noise1 = PerlinNoise_2D(x, y, persistence, octaves, interpolationType);
            float noise2 = PerlinNoise_2D(x - w, y, persistence, octaves, interpolationType);
            float noise3 = PerlinNoise_2D(x - w, y-h, persistence, octaves, interpolationType);
            float noise4 = PerlinNoise_2D(x, y-h, persistence, octaves, interpolationType);

            // Each sample is weighted by its distance from the opposite edges of the period. At
            // (0, 0) only noise1 counts, and as x nears w the weight passes to noise2, whose value
            // matches the one at x = 0.
            return (noise1 * (w - x) * (h - y) + noise2 * (x) * (h - y) + noise3*(x) * (y) + noise4*(w - x) * (y)) / (w * h);
        }

        public static float PerlinNoise_2D(float x, float y, float persistence, float octaves, STMaths.InterpolationType interpolationType)
        {
            float total = 0;
            
            for(int i = 0; i < octaves; i++)
            {
                float frequency = (float)Math.Pow(2, i);
                float amplitude = (float)Math.Pow(persistence, i);

                total = total + InterpolatedNoise_2D(x * frequency, y * frequency, interpolationType) * amplitude;
            }

            return total;
        }

        private static float Noise_2D(int x, int y)
        {
            // Folds x and y into one integer, then hashes it the same way Random does, giving
            // -1..1.
            int n = x + y * 57;
            n = (n << 13) ^ n;
            return (1.0f - ((n * (n * n * 15731 + 789221) + 1376312589) & 0x7fffffff) / 1073741824.0f);    
        }

        private static float SmoothedNoise_2D(float x, float y)
        {
            // Weights: corners 4 × 1/16 = 0.25, sides 4 × 1/80 = 0.05, centre 0.25. The total is
            // 0.55, so the output stays within -0.55..0.55.
            float corners = (Noise_2D(x - 1, y - 1) + Noise_2D(x + 1, y - 1) + Noise_2D(x - 1, y + 1) + Noise_2D(x + 1, y + 1)) / 16;
            float sides = (Noise_2D(x - 1, y) + Noise_2D(x + 1, y) + Noise_2D(x, y - 1) + Noise_2D(x, y + 1)) / (8 * 10);
            float center = Noise_2D(x, y) / 4;

            return corners + sides + center;
        }

        public static float InterpolatedNoise_2D(float x, float y, STMaths.InterpolationType interpolationType)
        {
            int wholeX = (int)x;
            float fracX = x - wholeX;

           
            int wholeY = (int)y;
            float fracY = y - wholeY;

            int wholeXPlusOne = wholeX + 1;
            int wholeYPlusOne = wholeY + 1;


            // The four cell corners, used by the linear and cosine paths.
            float v1 = SmoothedNoise_2D(wholeX, wholeY);
            float v2 = SmoothedNoise_2D(wholeXPlusOne, wholeY);
            float v3 = SmoothedNoise_2D(wholeX, wholeYPlusOne);
            float v4 = SmoothedNoise_2D(wholeXPlusOne, wholeYPlusOne);


            // Interpolates along x on both rows, then between the rows along y. Cubic needs one
            // extra lattice row and column on each side.
            if (interpolationType == STMaths.InterpolationType.Cubic)
            {
                // Local function that interpolates one lattice row across x, from the column
                // before the cell to the column after it.
                float Row(int row) { return STMaths.CubicInterpolate(SmoothedNoise_2D(wholeX - 1, row), SmoothedNoise_2D(wholeX, row), SmoothedNoise_2D(wholeXPlusOne, row), SmoothedNoise_2D(wholeX + 2, row), fracX); }
                return STMaths.CubicInterpolate(Row(wholeY - 1), Row(wholeY), Row(wholeYPlusOne), Row(wholeY + 2), fracY);
            }
            if (interpolationType == STMaths.InterpolationType.Linear)
                return STMaths.BilinearInterpolate(v1, v2, v3, v4, fracX, fracY);

            // Cosine is the fallback for any type other than Cubic or Linear.
            float i1 = STMaths.CosineInterpolate(v1, v2, fracX);
            float i2 = STMaths.CosineInterpolate(v3, v4, fracX);

            return STMaths.CosineInterpolate(i1, i2, fracY);
        }
    }
}
