/*
 * Exposes a SynchronizationContext for posting work, along with explicit disposal.
 */
using System.Threading;

namespace Evleria.Galrolix.TextureGenerator.Services.Threading
{
    public interface IThreadDispatcher
    {
        public SynchronizationContext Context { get; }

        void Dispose();
    }
}
