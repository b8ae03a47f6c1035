// A plain stand-in for the ACD engine class ZalriRex.ACD.ACD, which is not in the tree (the distribution engine
// itself is not rebuilt): the member ClientApp (049) calls on the domain's "Acd" entry. Nothing in this tree runs
// the engine or registers it, so it distributes nothing and knows no queue.
namespace ZalriRex.ACD
{
    public class ACD
    {
        /// <summary>The state of a queue of the engine: items waiting and agents related to it.</summary>
        public class QueueState
        {
            public int Items { get; set; }
            public int RelatedAgents { get; set; }
        }

        /// <summary>The queue's state, or null for a queue the engine does not run (all of them here).</summary>
        public QueueState GetQueue(string queueId)
        {
            return null;
        }
    }
}
