/*
 * Loads and unloads its content through an STContentManager.
 */
using TorlaVex;

namespace TorlaVex.Misc
{
    public interface MemoryResource
    {
        void Load(STContentManager content);
        void Unload(STContentManager content);
    }
}
