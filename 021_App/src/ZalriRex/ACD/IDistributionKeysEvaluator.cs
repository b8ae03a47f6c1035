namespace ZalriRex.ACD
{
    using ZalriRex;
    using ZalriRex.ACD;
    using ZalriRex.Admin;
    using ZalriRex.Dispatcher;
    using System.Collections.Generic;

    /// <summary>
    /// Defines the methods required to use the <see cref="DistributionHelper" /> class for sorting
    /// content queues and distributing agents.
    /// </summary>
    public interface IDistributionKeysEvaluator
    {
        /// <summary>
        /// Initializes the evaluator.
        /// </summary>
        /// <param name="instanceName">Name of the ACD instance using this
        /// evaluator.</param>
        /// <param name="adminAccess">Configuration database access object.</param>
        /// <param name="mainDispatcher">Dispatcher on which the evaluator is allowed to work.</param>
        void Load(string instanceName, AdminAccess adminAccess, IDispatcher mainDispatcher);

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        void Unload();

        /// <summary>
        /// Evaluates the sorting keys for a given distribution pair (agentId, contactId).
        /// </summary>
        /// <param name="agentId">ID of an agent to evaluate sorting keys for.</param>
        /// <param name="contactId">ID of a content to evaluate sorting keys for.</param>
        /// <param name="key0">1st sorting key output value.</param>
        /// <param name="key1">2nd sorting key output value.</param>
        /// <param name="key2">3rd sorting key output value.</param>
        /// <param name="key3">4th sorting key output value.</param>
        /// <returns>true if evaluation completed without errors, otherwise false.</returns>
        bool EvaluateKeys(string agentId, string contactId, ref int key0, ref float key1, ref float key2, ref float key3);

        /// <summary>
        /// Called before the evaluation of the given agents.
        /// </summary>
        /// <param name="agents">Agents list.</param>
        void EvaluationLoopBegin(IList<Agent> agents);

        /// <summary>
        /// Called before the distribution of the given contents.
        /// </summary>
        /// <param name="distributions">Distribution list of contents.</param>
        void DistributionLoopBegin(List<DistributionHelper> distributions);

        /// <summary>
        /// Decides whether a given distribution is acceptable.
        /// </summary>
        /// <param name="distribution">Distribution helper to check.</param>
        /// <param name="agents">Agents list.</param>
        bool EvaluateDistribution(DistributionHelper distribution, IList<Agent> agents);

        /// <summary>
        /// Called after the distribution of the contents.
        /// </summary>
        void DistributionLoopEnd();
    }
}
