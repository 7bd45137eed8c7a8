/*
 * Contract for objects given an AI step with the elapsed seconds.
 */
namespace Crawlers
{
    interface IAIAgent
    {
        void UpdateAI(float timeStep);
    }
}
