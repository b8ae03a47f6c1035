/*
 * Keeps in-memory tables of agents (m_AgentList), campaigns (_Campaign), teams (_Team) and
 * personnel queues (_Queue) in step with configuration notices, and raises supervision events so
 * consumers can refresh. Each listener writes a log entry with the id at MonitoringLevel.Full,
 * then branches on whether the id is already a key and, for agents and campaigns, on the incoming
 * Active flag. Agents are never removed from m_AgentList here: deletion or deactivation sets
 * DeleteAgent, drops the personnel queue and raises a change event. Campaigns and teams are
 * removed outright and raise a removal event. Agent handlers fill Parameters before calling
 * CreateAgentPersonnelQueue, because that override reads the account and names back from
 * m_AgentList to build the queue description.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Security.Cryptography;

using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Admin;
using ZalriRex.Data;


using A;
using ZalriRex.Supervision;
using System.Reflection.Emit;
using System.Security.Principal;
using ZalriRex.ApplicationServer;

namespace ZalriRex.Statistics
{
    #region N    

    public partial class StateMachineSupervisor : StateMachine
    {
        /// <summary>
        /// This method will be called whenever an agent configuration change occured
        /// </summary>
        private void AgentListener(Agent A, Agent B)
        {
            // ERR-COO-001
            MonitoringLog(String.Format(global::A.YN.A(17558), B.Id), MonitoringLevel.Full);

            // Only B is read; A is unused. A known id is updated in place, while an unknown id is
            // created only when B.Active is true, so an inactive unknown agent produces nothing
            // beyond the log entry.
            if (m_AgentList.ContainsKey(B.Id))
            {
                // Deactivation keeps the entry in m_AgentList and only marks it: DeleteAgent
                // becomes true and Parameters.Active copies the false value, and the event raised
                // is a change, not a removal.
                if (!B.Active)
                {
                    // set delete flag
                    m_AgentList[B.Id].Parameters.AgentAccount = B.Account;
                    m_AgentList[B.Id].Parameters.AgentFirstName = B.FirstName;
                    m_AgentList[B.Id].Parameters.AgentLastName = B.LastName;
                    m_AgentList[B.Id].Parameters.Group = B.GroupKey;
                    m_AgentList[B.Id].Parameters.SupGroup = B.SupGroupKey;
                    m_AgentList[B.Id].DeleteAgent = true;
                    m_AgentList[B.Id].Parameters.Active = B.Active;
                    
                    // set delete flag of corresponding queue               
                    DeleteAgentPersonnelQueue(B.Id);

                    // Raised after DeleteAgentPersonnelQueue has run, so handlers already see this
                    // agent with PersonnelQueue set to null.
                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(B.Id, SupervisionDataClass.Agent, SupervisionRefreshType.Parameter));
                }
                else
                {
                    // The display flags are recopied from m_Config on every active update, so
                    // existing agents pick up the current DisplayPauseState and
                    // DisplayWaitingState each time they change.
                    m_AgentList[B.Id].DisplayPauseState = m_Config.DisplayPauseState;
                    m_AgentList[B.Id].DisplayWaitingState = m_Config.DisplayWaitingState;

                    m_AgentList[B.Id].Parameters.AgentAccount = B.Account;
                    m_AgentList[B.Id].Parameters.AgentFirstName = B.FirstName;
                    m_AgentList[B.Id].Parameters.AgentLastName = B.LastName;
                    m_AgentList[B.Id].Parameters.Group = B.GroupKey;
                    m_AgentList[B.Id].Parameters.SupGroup = B.SupGroupKey;

                    // Must follow the Parameters assignments, because the queue description is
                    // formatted from the account and names just written. For an agent whose queue
                    // was deleted earlier, this call creates the queue again and reattaches
                    // PersonnelQueue.
                    CreateAgentPersonnelQueue(B.Id);

                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(B.Id, SupervisionDataClass.Agent, SupervisionRefreshType.Parameter));
                }
            
            }
            else
            {
                // An inactive agent that is not yet known is not added at all.
                if (B.Active)
                {
                    // create new agent
                    m_AgentList.Add(B.Id, new AgentDescription(B.Id));
                    m_AgentList[B.Id].DisplayPauseState = m_Config.DisplayPauseState;
                    m_AgentList[B.Id].DisplayWaitingState = m_Config.DisplayWaitingState;

                    // AgentId is written only when an entry is created; no update path in this
                    // file changes it.
                    m_AgentList[B.Id].Parameters.AgentId = B.Id;
                    m_AgentList[B.Id].Parameters.AgentAccount = B.Account;
                    m_AgentList[B.Id].Parameters.AgentFirstName = B.FirstName;
                    m_AgentList[B.Id].Parameters.AgentLastName = B.LastName;
                    m_AgentList[B.Id].Parameters.Group = B.GroupKey;
                    m_AgentList[B.Id].Parameters.SupGroup = B.SupGroupKey;
                    
                    // create corresponding queue                  
                    CreateAgentPersonnelQueue(B.Id);
                    
                    // New agents raise Added, while every agent update path in this file raises
                    // Changed with refresh type Parameter.
                    OnSupervisionItemAdded(new SupervisionEventArgs(B.Id, SupervisionDataClass.Agent));
                }
            }
        }

        /// <summary>
        /// This method will be called whenever an agent is deleted
        /// </summary>
        private void AgentDeleteListener(Agent A)
        {
            // ERR-COO-001
            MonitoringLog(String.Format(global::A.YN.A(17619), A.Id), MonitoringLevel.Full);

            // Unknown ids are ignored apart from the log entry. Unlike the deactivation path in
            // AgentListener, Group is left unchanged here and the agent's Teams list is emptied.
            if (m_AgentList.ContainsKey(A.Id))
            {
                // set delete flag
                m_AgentList[A.Id].Parameters.AgentAccount = A.Account;
                m_AgentList[A.Id].Parameters.AgentFirstName = A.FirstName;
                m_AgentList[A.Id].Parameters.AgentLastName = A.LastName;                
                m_AgentList[A.Id].Parameters.SupGroup = A.SupGroupKey;
                m_AgentList[A.Id].DeleteAgent = true;
                m_AgentList[A.Id].Parameters.Active = A.Active;
                // all teams must be deleted
                m_AgentList[A.Id].Parameters.Teams.Clear();

                // set delete flag of corresponding queue              

                DeleteAgentPersonnelQueue(A.Id);

                // The agent stays in m_AgentList, marked by DeleteAgent, so this is reported as a
                // change rather than a removal.
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(A.Id, SupervisionDataClass.Agent, SupervisionRefreshType.Parameter));
            }            
        }

        /// <summary>
        /// This method will be called whenever an agent has been added
        /// </summary>
        private void AgentAddListener(Agent A)
        {
            // ERR-COO-001
            MonitoringLog(String.Format(global::A.YN.A(17680), A.Id), MonitoringLevel.Full);
            
            // A known entry is refreshed whatever A.Active says, and Parameters.Active is copied.
            // DeleteAgent is not touched on this path, and the personnel queue is created or
            // refreshed.
            if (m_AgentList.ContainsKey(A.Id))
            {
                m_AgentList[A.Id].Parameters.AgentAccount = A.Account;
                m_AgentList[A.Id].Parameters.AgentFirstName = A.FirstName;
                m_AgentList[A.Id].Parameters.AgentLastName = A.LastName;
                m_AgentList[A.Id].Parameters.Group = A.GroupKey;
                m_AgentList[A.Id].Parameters.SupGroup = A.SupGroupKey;
                m_AgentList[A.Id].Parameters.Active = A.Active;

                // set corresponding queue name          
                CreateAgentPersonnelQueue(A.Id);

                // Raised after the queue refresh, so PersonnelQueue already points at the entry in
                // _Queue.
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(A.Id, SupervisionDataClass.Agent, SupervisionRefreshType.Parameter));
            }
            else
            {
                // Only an active unknown agent is created. Parameters.Active is set during this
                // creation, which the creation path in AgentListener does not do.
                if (A.Active)
                {
                    // create new agent
                    m_AgentList.Add(A.Id, new AgentDescription(A.Id));
                    m_AgentList[A.Id].DisplayPauseState = m_Config.DisplayPauseState;
                    m_AgentList[A.Id].DisplayWaitingState = m_Config.DisplayWaitingState;

                    m_AgentList[A.Id].Parameters.AgentId = A.Id;
                    m_AgentList[A.Id].Parameters.Active = A.Active;

                    m_AgentList[A.Id].Parameters.AgentAccount = A.Account;
                    m_AgentList[A.Id].Parameters.AgentFirstName = A.FirstName;
                    m_AgentList[A.Id].Parameters.AgentLastName = A.LastName;
                    m_AgentList[A.Id].Parameters.Group = A.GroupKey;
                    m_AgentList[A.Id].Parameters.SupGroup = A.SupGroupKey;
                    
                    // set corresponding queue name                  
                    CreateAgentPersonnelQueue(A.Id);

                    OnSupervisionItemAdded(new SupervisionEventArgs(A.Id, SupervisionDataClass.Agent));
                }
            }
        }

        #region PersonnelQueue

        /// <summary>
        /// Create a personnel queue for a agent
        /// </summary>
        protected override void CreateAgentPersonnelQueue(string agentId)
        {
            // The base class runs first. The rest acts only for agents present in m_AgentList,
            // since the description is built from their Parameters.
            base.CreateAgentPersonnelQueue(agentId);
            
            if (m_AgentList.ContainsKey(agentId))
            {
                // Logged only for known agents; an unknown id leaves no entry from this method.
                MonitoringLog(String.Format(A.YN.A(17735), agentId), MonitoringLevel.Full);
                // An existing queue is reused and only its description, group key and type are
                // rewritten, so any reference already held to that instance, such as the agent's
                // PersonnelQueue, sees the new values.
                if (_Queue.ContainsKey(agentId))
                {                    
                    // The description is produced by a format string taking three arguments:
                    // account, first name and last name, in that order.
                    _Queue[agentId].Description = String.Format(A.YN.A(17818), m_AgentList[agentId].Parameters.AgentAccount, m_AgentList[agentId].Parameters.AgentFirstName, m_AgentList[agentId].Parameters.AgentLastName);
                    _Queue[agentId].GroupKey = A.YN.A(17891);
                    _Queue[agentId].Type = QueueType.Personnel;
                }
                else
                {
                    // A new queue is keyed by the agent id and also carries that id as its own Id,
                    // which is the value DeleteAgentPersonnelQueue later passes to DeleteQueue.
                    _Queue.Add(agentId, new Queue());
                    _Queue[agentId].Id = agentId;
                    _Queue[agentId].Description = String.Format(A.YN.A(17818), m_AgentList[agentId].Parameters.AgentAccount, m_AgentList[agentId].Parameters.AgentFirstName, m_AgentList[agentId].Parameters.AgentLastName);
                    _Queue[agentId].GroupKey = A.YN.A(17891);
                    _Queue[agentId].Type = QueueType.Personnel;
                }

                // The agent and the _Queue entry share the same Queue instance, so later changes made
                // through either one are seen by both.
                m_AgentList[agentId].PersonnelQueue = _Queue[agentId];
            }
        }

        /// <summary>
        /// Delete a personnel queue after an agent has been deleted
        /// </summary>
        protected override void DeleteAgentPersonnelQueue(string agentId)
        {
            // Base cleanup runs first, then the queue is deleted through DeleteQueue.
            base.DeleteAgentPersonnelQueue(agentId);

            // A separate queue object that carries only the agent id is built to name the
            // personnel queue, since that queue was stored with Id equal to the agent id.
            ZalriRex.Admin.Queue Q = new ZalriRex.Admin.Queue();
            Q.Id = agentId;
            DeleteQueue(Q);
            
            // The agent's queue reference is cleared only if the agent is still a key; the agent
            // entry itself remains.
            if (m_AgentList.ContainsKey(agentId))
            {
                m_AgentList[agentId].PersonnelQueue = null;
            }
                        
        }

        #endregion

        #region Campaign

        /// <summary>
        /// This method will be called whenever an campaign configuration change occured
        /// </summary>
        private void CampaignListener(Campaign A, Campaign B)
        {
            // ERR-COO-001
            MonitoringLog(String.Format(global::A.YN.A(17928), B.Id), MonitoringLevel.Full);
            // Only B is read. A known id is either removed (inactive) or refreshed (active), and
            // an unknown id is added only when active.
            if (_Campaign.ContainsKey(B.Id))
            {
                // An inactive campaign is removed from _Campaign entirely, so it raises a removal event.
                // Deactivated agents raise a change event instead.
                if (!B.Active)
                {
                    // ContainsKey has just confirmed the key, so IndexOfKey yields a valid index
                    // for RemoveAt.
                    _Campaign.RemoveAt(_Campaign.IndexOfKey(B.Id));

                    OnSupervisionItemRemoved(new SupervisionEventArgs(B.Id, SupervisionDataClass.Campaign));
                }
                else
                {
                    _Campaign[B.Id].Description = B.Description;
                    _Campaign[B.Id].Group = B.GroupKey;
                    _Campaign[B.Id].SupGroup = B.SupGroupKey;
                    // Inbound and Outbound are cleared and then refilled with activity ids, so
                    // they match B exactly. For example, if B lists inbound activities a1 and a2,
                    // Inbound ends up holding a1 and a2 even if it held a3 before.
                    _Campaign[B.Id].Inbound.Clear();
                    for (int i = 0; i < B.InboundActivities.Count; i++)
                    {
                        _Campaign[B.Id].Inbound.Add(B.InboundActivities[i].Id);
                    }
                    _Campaign[B.Id].Outbound.Clear();
                    for (int i = 0; i < B.OutboundActivities.Count; i++)
                    {
                        _Campaign[B.Id].Outbound.Add(B.OutboundActivities[i].Id);
                    }

                    // UpdateCampaignName receives the campaign's Description on every refresh and
                    // on every creation.
                    UpdateCampaignName(B.Id, B.Description);

                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(B.Id, SupervisionDataClass.Campaign, SupervisionRefreshType.Parameter));
                }
            }
            else
            {
                if (B.Active)
                {
                    // A new CampaignDescription is filled without clearing Inbound and Outbound
                    // first, so the activity lists are whatever the constructor provides, plus B's
                    // ids.
                    _Campaign.Add(B.Id, new CampaignDescription());
                    _Campaign[B.Id].Id = B.Id;
                    _Campaign[B.Id].Description = B.Description;
                    _Campaign[B.Id].Group = B.GroupKey;
                    _Campaign[B.Id].SupGroup = B.SupGroupKey;
                    for (int i = 0; i < B.InboundActivities.Count; i++)
                    {
                        _Campaign[B.Id].Inbound.Add(B.InboundActivities[i].Id);
                    }
                    for (int i = 0; i < B.OutboundActivities.Count; i++)
                    {
                        _Campaign[B.Id].Outbound.Add(B.OutboundActivities[i].Id);
                    }

                    UpdateCampaignName(B.Id, B.Description);

                    // Added is raised only after the lists and the name are set.
                    OnSupervisionItemAdded(new SupervisionEventArgs(B.Id, SupervisionDataClass.Campaign));
                }
            }
        }

        /// <summary>
        /// This method will be called whenever an campaign is deleted
        /// </summary>
        private void CampaignDeleteListener(Campaign A)
        {
            // ERR-COO-001
            MonitoringLog(String.Format(global::A.YN.A(17995), A.Id), MonitoringLevel.Full);
            // An existing entry is removed outright and Removed is raised; an unknown id produces
            // only the log entry.
            if (_Campaign.ContainsKey(A.Id))
            {
                _Campaign.RemoveAt(_Campaign.IndexOfKey(A.Id));

                OnSupervisionItemRemoved(new SupervisionEventArgs(A.Id, SupervisionDataClass.Campaign));
            }
        }

        /// <summary>
        /// This method will be called whenever an campaign has been added
        /// </summary>
        private void CampaignAddListener(Campaign A)
        {
            // ERR-COO-001
            MonitoringLog(String.Format(global::A.YN.A(18062), A.Id), MonitoringLevel.Full);
            // Unlike CampaignListener, a known campaign is refreshed here even if A.Active is
            // false; this path never removes it.
            if (_Campaign.ContainsKey(A.Id))
            {
                _Campaign[A.Id].Description = A.Description;
                _Campaign[A.Id].Group = A.GroupKey;
                _Campaign[A.Id].SupGroup = A.SupGroupKey;
                _Campaign[A.Id].Inbound.Clear();
                for (int i = 0; i < A.InboundActivities.Count; i++)
                {
                    _Campaign[A.Id].Inbound.Add(A.InboundActivities[i].Id);
                }
                _Campaign[A.Id].Outbound.Clear();
                for (int i = 0; i < A.OutboundActivities.Count; i++)
                {
                    _Campaign[A.Id].Outbound.Add(A.OutboundActivities[i].Id);
                }

                UpdateCampaignName(A.Id, A.Description);

                OnSupervisionItemChanged(new SupervisionChangeEventArgs(A.Id, SupervisionDataClass.Campaign, SupervisionRefreshType.Parameter));
            }
            else
            {
                // An unknown inactive campaign is ignored.
                if (A.Active)
                {
                    _Campaign.Add(A.Id, new CampaignDescription());
                    _Campaign[A.Id].Id = A.Id;
                    _Campaign[A.Id].Description = A.Description;
                    _Campaign[A.Id].Group = A.GroupKey;
                    _Campaign[A.Id].SupGroup = A.SupGroupKey;
                    for (int i = 0; i < A.InboundActivities.Count; i++)
                    {
                        _Campaign[A.Id].Inbound.Add(A.InboundActivities[i].Id);
                    }
                    for (int i = 0; i < A.OutboundActivities.Count; i++)
                    {
                        _Campaign[A.Id].Outbound.Add(A.OutboundActivities[i].Id);
                    }

                    UpdateCampaignName(A.Id, A.Description);

                    OnSupervisionItemAdded(new SupervisionEventArgs(A.Id, SupervisionDataClass.Campaign));
                }
            }
        }

        #endregion Campaign

        #region Teams

        /// <summary>
        /// Update Queues and Agents according to the values used in the Team
        /// </summary>
        private void UpdateTeam(TeamDescription I_Teamdescription, Team I_Team)
        {
            #region update Queues
            // Both lists are cleared before they are refilled, so queues or agents no longer tied
            // to the team disappear.
            I_Teamdescription.Queues.Clear();

            for (int i = 0; i < I_Team.CrossPoints.Count; i++)
            {
                // One QueueId is added per cross point, in cross-point order.
                I_Teamdescription.Queues.Add(I_Team.CrossPoints[i].QueueId);
            }
            #endregion

            #region update Agents
            I_Teamdescription.Agents.Clear();

            // Members are fetched from m_AdminAccess by team id instead of being read from I_Team,
            // so the list reflects what that lookup returns at call time.
            foreach (Agent a in m_AdminAccess.GetAgentsInTeam(I_Team.Id))
                I_Teamdescription.Agents.Add(a.Id);
            #endregion
        }

        /// <summary>
        /// This method will be called whenever an team configuration change occured
        /// </summary>
        private void TeamListener(Team A, Team B)
        {
            // ERR-COO-001
            MonitoringLog(String.Format(global::A.YN.A(18123), B.Id), MonitoringLevel.Full);
            
            // Teams have no Active check: every notice either refreshes a known team or adds an
            // unknown one. Only B is read.
            if (_Team.ContainsKey(B.Id))
            {
                _Team[B.Id].Description = B.Description;
                _Team[B.Id].Group = B.GroupKey;
                // UpdateTeam runs after Description and Group are set and before the event, so
                // listeners see complete queue and agent lists.
                UpdateTeam(_Team[B.Id], B);

                OnSupervisionItemChanged(new SupervisionChangeEventArgs(B.Id, SupervisionDataClass.Team, SupervisionRefreshType.Parameter));
            }
            else
            {
                // An unknown team is always created, regardless of its state.
                _Team.Add(B.Id, new TeamDescription());
                _Team[B.Id].Id = B.Id;
                _Team[B.Id].Description = B.Description;
                _Team[B.Id].Group = B.GroupKey;
                UpdateTeam(_Team[B.Id], B);

                OnSupervisionItemAdded(new SupervisionEventArgs(B.Id, SupervisionDataClass.Team));
            }
        }

        /// <summary>
        /// This method will be called whenever an team is deleted
        /// </summary>
        private void TeamDeleteListener(Team A)
        {
            // ERR-COO-001
            MonitoringLog(String.Format(global::A.YN.A(18182), A.Id), MonitoringLevel.Full);
            
            // ContainsKey ensures that IndexOfKey finds the entry before RemoveAt uses its index;
            // an unknown id produces only the log entry.
            if (_Team.ContainsKey(A.Id))
            {
                _Team.RemoveAt(_Team.IndexOfKey(A.Id));

                OnSupervisionItemRemoved(new SupervisionEventArgs(A.Id, SupervisionDataClass.Team));
            }
        }

        /// <summary>
        /// This method will be called whenever an team has been added
        /// </summary>
        private void TeamAddListener(Team A)
        {
            // ERR-COO-001
            MonitoringLog(String.Format(global::A.YN.A(18241), A.Id), MonitoringLevel.Full);
            
            // Handled the same way as TeamListener, but driven by the single Team argument.
            if (_Team.ContainsKey(A.Id))
            {
                _Team[A.Id].Description = A.Description;
                _Team[A.Id].Group = A.GroupKey;
                UpdateTeam(_Team[A.Id], A);

                OnSupervisionItemChanged(new SupervisionChangeEventArgs(A.Id, SupervisionDataClass.Team, SupervisionRefreshType.Parameter));
            }
            else
            {
                _Team.Add(A.Id, new TeamDescription());
                _Team[A.Id].Id = A.Id;
                _Team[A.Id].Description = A.Description;
                _Team[A.Id].Group = A.GroupKey;
                UpdateTeam(_Team[A.Id], A);

                OnSupervisionItemAdded(new SupervisionEventArgs(A.Id, SupervisionDataClass.Team));
            }
        }

        #endregion

        #region Qualification

        /// <summary>
        /// This method will be called whenever an qualification configuration change occured
        /// </summary>
        private void QualificationListener(Qualification A, Qualification B)
        {
        }

        /// <summary>
        /// This method will be called whenever an qualification is deleted
        /// </summary>
        private void QualificationDeleteListener(Qualification A)
        {
        }

        /// <summary>
        /// This method will be called whenever an qualification has been added
        /// </summary>
        private void QualificationAddListener(Qualification A)
        {
        }

        #endregion
    }
    #endregion
}
