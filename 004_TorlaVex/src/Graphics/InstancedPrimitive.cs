/*
 * Draws one shared mesh many times in a single call per effect pass, with per-instance values of
 * type T taken from InstanceData. Callers fill InstanceData and must set DataVertexDeclaration
 * before the first Draw; Draw then uploads the instances into a second vertex buffer and binds it
 * next to the mesh buffer. The mesh buffers come from another Primitive by reference, so several
 * instanced primitives can reuse one mesh.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using TorlaVex.Collections;

namespace TorlaVex.Graphics
{
    public class InstancedPrimitive<T> : Primitive where T : struct
    {
        public DynamicVertexBuffer DataVertexBuffer { get; private set; }
        public STList<T> InstanceData { get; set; }
        public VertexDeclaration DataVertexDeclaration { get; set; }
        

        /// <summary>
        /// Default instance list capacity is 100.
        /// </summary>
        public InstancedPrimitive()
            : this(100)
        {
        }

        public InstancedPrimitive(int instanceDataCapacity)
        {
            InstanceData = new STList<T>(instanceDataCapacity);
        }

        public InstancedPrimitive(Primitive copyPrimitive)
            : this(copyPrimitive, 100)
        {
        }
 
        public InstancedPrimitive(Primitive copyPrimitive, int instanceDataCapacity)
            : this(instanceDataCapacity)
        {
            this.VertexBuffer = copyPrimitive.VertexBuffer;
            this.IndexBuffer = copyPrimitive.IndexBuffer;
            this.IndexStart = copyPrimitive.IndexStart;
            this.VertexCount = copyPrimitive.VertexCount;
            this.VertexStart = copyPrimitive.VertexStart;
            this.PrimitiveCount = copyPrimitive.PrimitiveCount;
            this.PrimitiveType = copyPrimitive.PrimitiveType;
            // VertexBuffer and IndexBuffer are the same objects as copyPrimitive's, so the flag is
            // set to mark them as shared.
            this.SharesBuffers = true;
        }

        /// <summary>
        /// Draw must not be called after this, since InstanceData is left null.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (DataVertexBuffer != null && !DataVertexBuffer.IsDisposed) DataVertexBuffer.Dispose();
            InstanceData.Clear();
            InstanceData = null;
        }

        /// <summary>
        /// The copy shares the mesh buffers and declaration but starts with its own empty instance
        /// list and no data buffer.
        /// </summary>
        public override Primitive Copy()
        {
            InstancedPrimitive<T> copy = new InstancedPrimitive<T>();
            copy.VertexBuffer = this.VertexBuffer;
            copy.IndexBuffer = this.IndexBuffer;
            copy.IndexStart = this.IndexStart;
            copy.VertexCount = this.VertexCount;
            copy.VertexStart = this.VertexStart;
            copy.PrimitiveCount = this.PrimitiveCount;
            copy.PrimitiveType = this.PrimitiveType;
            copy.VertexType = this.VertexType;
            copy.IndexType = this.IndexType;
            copy.DataVertexDeclaration = this.DataVertexDeclaration;
            copy.SharesBuffers = true;
            return copy;
        }

        public override void Draw(Effect effect)
        {
            // With no instances there is nothing to upload or draw, and no buffer is created.
            if (InstanceData.Count == 0)
            {
                return;
            }

            GraphicsDevice device = effect.GraphicsDevice;

            // The buffer only grows: 80 instances over a 50-slot buffer recreate it with 80 slots,
            // and a later frame with 60 reuses those 80 slots.
            if (DataVertexBuffer == null ||
                InstanceData.Count > DataVertexBuffer.VertexCount)
            {
                if (DataVertexBuffer != null) DataVertexBuffer.Dispose();
                DataVertexBuffer = new DynamicVertexBuffer(device, DataVertexDeclaration, InstanceData.Count, BufferUsage.WriteOnly);
            }
            // Only the first Count items are uploaded; Discard lets the driver replace the
            // buffer's previous contents.
            DataVertexBuffer.SetData<T>(InstanceData.Data, 0, InstanceData.Count, SetDataOptions.Discard);

            // Slot 0 holds the mesh vertices; the data buffer uses instance frequency 1, so it
            // advances once per instance.
            device.SetVertexBuffers(
                new VertexBufferBinding(VertexBuffer),
                new VertexBufferBinding(DataVertexBuffer, 0, 1));
            device.Indices = IndexBuffer;
            
            // Each pass draws every instance: the mesh's indexed primitives, repeated
            // InstanceData.Count times.
            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; ++i)
            {
                EffectPass pass = effect.CurrentTechnique.Passes[i];
                pass.Apply();
                device.DrawInstancedPrimitives(PrimitiveType, 0, 0, VertexCount, IndexStart, PrimitiveCount, InstanceData.Count);
            }
        }
    }
}
