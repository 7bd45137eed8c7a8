#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace TorlaVex.Graphics {
    /// <summary>
    /// 
    /// </summary>
    public class Primitive : IDisposable  {
        /// <summary>
        /// 
        /// </summary>
        public Primitive() {}
        /// <summary>
        /// 
        /// </summary>
        ~Primitive() {
            Dispose();
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void Dispose() {
            // A copy shares its source's buffers, so only the source disposes them.
            if (SharesBuffers)
                return;
            if (VertexBuffer != null && !VertexBuffer.IsDisposed)
                VertexBuffer.Dispose();
            if (IndexBuffer != null && !IndexBuffer.IsDisposed)
                IndexBuffer.Dispose();
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual Primitive Copy() {
            Primitive copy = new Primitive();
            copy.VertexBuffer = this.VertexBuffer;
            copy.IndexBuffer = this.IndexBuffer;
            copy.IndexStart = this.IndexStart;
            copy.VertexCount = this.VertexCount;
            copy.VertexStart = this.VertexStart;
            copy.PrimitiveCount = this.PrimitiveCount;
            copy.PrimitiveType = this.PrimitiveType;
            copy.VertexType = this.VertexType;
            copy.IndexType = this.IndexType;
            copy.SharesBuffers = true;
            return copy;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="effect"></param>
        public virtual void Draw(Effect effect) {
            var device = effect.GraphicsDevice;
            device.SetVertexBuffer(VertexBuffer);
            device.Indices = IndexBuffer;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes) {
                pass.Apply();
                // The base vertex is VertexStart, so indices are relative to it; minVertexIndex is
                // zero.
                device.DrawIndexedPrimitives(PrimitiveType, VertexStart, 0, VertexCount, IndexStart,
                                             PrimitiveCount);
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public VertexBuffer VertexBuffer { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public IndexBuffer IndexBuffer { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public PrimitiveType PrimitiveType { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public int VertexStart { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public int VertexCount { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public int IndexStart { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public int PrimitiveCount { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public Type VertexType { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public Type IndexType { get; set; }
        /// <summary>
        /// True for a copy, whose vertex and index buffers belong to the primitive it was copied from.
        /// </summary>
        protected bool SharesBuffers { get; set; }
    }
}
