/*
 * Fills the instance's typed configuration arrays from data retrievers, one private loader per
 * collection. Each loader calls its retriever's Execute, then reads that retriever's
 * ErrorHasOccured flag. On error it logs an abort message and returns false without touching its
 * field. On success it stores a new typed array: an empty one for a null result, otherwise an
 * element-by-element downcast copy of the object[] result. Only the appointments-area loader also
 * reorders its data, sorting by DisplayOrder, and each loader reads only its own retriever and
 * writes only its own field.
 */
using System;
using System.Collections.Generic;
using ZalriRex;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;
using System.Xml.Serialization;

namespace ZalriRex.Admin
{
    public partial class AdminAccess
    {
        /// <summary>
        /// Runs the qualification retriever and, on success, replaces the field with the typed
        /// result. It returns false only when the retriever reports an error, so an empty result
        /// still counts as success.
        /// </summary>
        private bool LoadQualifications()
        {
            // Execute hands back untyped objects. The error flag is read only after this call, so
            // it reflects this run of the retriever.
            object[] objs = qualificationRetriever.Execute();
            // The flag is checked before the result is touched, so objects from a failed run are
            // never stored.
            if (qualificationRetriever.ErrorHasOccured)
            {
                // String.Format gets no arguments here, so the text is logged as written. The
                // second argument is the category used by every loader in this file.
                Monitoring.Log(String.Format("Aborting update process due to error occured when loading Qualifications"), "AdminAccess");
                // Returning before the assignment leaves the field holding whatever array an
                // earlier successful load stored.
                return false;
            }
            // Null is treated as "nothing found" rather than as an error. The else branch stores a
            // zero-length array so readers of the field can iterate without a null check.
            if (objs != null)
            {
                // The array is sized from the result: 4 returned objects give a Qualification[4],
                // 0 give an empty one.
                this.cd = new Qualification[objs.Length];
                // Array.Copy casts each object to Qualification as it copies. Null entries stay
                // null, and an element of another type raises InvalidCastException rather than a
                // false return.
                Array.Copy(objs, this.cd, this.cd.Length);
            } else { this.cd = new Qualification[0]; }
            return true;
        }

        /// <summary>
        /// Phones follow the same steps: run the retriever, return false on its error flag,
        /// otherwise store a typed copy or an empty array.
        /// </summary>
        private bool LoadPhones()
        {
			object[]objs=phoneRetriever.Execute();
			if(phoneRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading Phones"),"AdminAccess");
				return false;
			}
			// A null result and a zero-length result both end up as an empty Phone array. Only the
			// retriever's error flag separates failure from "no rows".
			if(objs!= null) 
			{
				this.ce=new Phone[objs.Length];
				Array.Copy(objs, this.ce, this.ce.Length);
			}else{this.ce=new Phone[0];}
			return true;
        }

        /// <summary>
        /// Loads numbering rules the same way. A failure is reported only through the return value
        /// and the log entry, not by an exception.
        /// </summary>
        private bool LoadNumberingRules()
        {
			object[]objs=numberingRuleRetriever.Execute();
			if(numberingRuleRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading NumberingRules"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.cf=new NumberingRule[objs.Length];
				// Source and destination lengths match, so the whole result is copied with no
				// truncation.
				Array.Copy(objs, this.cf, this.cf.Length);
			}else{this.cf=new NumberingRule[0];}
			return true;
        }

        /// <summary>
        /// Loads plannings. The field is reassigned rather than filled in place, so a reference
        /// taken before the call keeps pointing at the old array.
        /// </summary>
        private bool LoadPlannings()
        {
			object[]objs=planningRetriever.Execute();
			if(planningRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading Plannings"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.cg=new Planning[objs.Length];
				Array.Copy(objs, this.cg, this.cg.Length);
			}else{this.cg=new Planning[0];}
			return true;
        }


        /// <summary>
        /// Loads planning time spans. A failed load logs and leaves the current array in place,
        /// even if it came from an older run.
        /// </summary>
        private bool LoadPlanningTimeSpans()
        {
			object[]objs=planningTimeSpanRetriever.Execute();
			if(planningTimeSpanRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading PlanningTimeSpans"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.ch=new PlanningTimeSpan[objs.Length];
				Array.Copy(objs, this.ch, this.ch.Length);
			}else{this.ch=new PlanningTimeSpan[0];}
			return true;
        }

        /// <summary>
        /// Loads special days. A null result replaces any earlier data with an empty array, which
        /// differs from the error case, where earlier data survives.
        /// </summary>
        private bool LoadSpecialDays()
        {
			object[]objs=specialDayRetriever.Execute();
			if(specialDayRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading SpecialDays"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.ci=new SpecialDay[objs.Length];
				Array.Copy(objs, this.ci, this.ci.Length);
			}else{this.ci=new SpecialDay[0];}
			return true;
        }

        /// <summary>
        /// Loads report settings into a ReportSettings array using the same null-to-empty rule.
        /// </summary>
        private bool LoadReportSettings()
        {
			object[]objs=reportSettingsRetriever.Execute();
			if(reportSettingsRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading ReportingSettings"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.cj=new ReportSettings[objs.Length];
				Array.Copy(objs, this.cj, this.cj.Length);
			}else{this.cj=new ReportSettings[0];}
			return true;
        }

        /// <summary>
        /// Loads translations. The result count sets the array length, so a retriever returning 0
        /// objects and one returning null leave the same state.
        /// </summary>
        private bool LoadTranslations()
        {
            object[] objs = translationRetriever.Execute();
            if (translationRetriever.ErrorHasOccured)
            {
                Monitoring.Log(String.Format("Aborting update process due to error occured when loading Translations"), "AdminAccess");
                return false;
            }
            if (objs != null)
            {
                this.ck = new Translation[objs.Length];
                Array.Copy(objs, this.ck, this.ck.Length);
            }
            else { this.ck = new Translation[0]; }
            return true;
        }

        /// <summary>
        /// Loads closed actions with the three-argument Array.Copy, which copies from index 0 of
        /// both arrays.
        /// </summary>
        private bool LoadClosedActions()
        {
			object[]objs=closedActionRetriever.Execute();
			if(closedActionRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading ClosedActions"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.dn=new ClosedAction[objs.Length];
				Array.Copy(objs, this.dn, this.dn.Length);
			}else{this.dn=new ClosedAction[0];}
			return true;
        }

        /// <summary>
        /// Unlike most loaders here, this one copies into a list so it can reorder the areas before
        /// storing them.
        /// </summary>
        private bool LoadAppointmentsAreas()
        {
			object[]objs=appointmentsAreaRetriever.Execute();
			if(appointmentsAreaRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading AppointmentsAreas"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
                // The list lets the areas be sorted without first sizing and filling a typed
                // array.
                List<AppointmentsArea> areas = new List<AppointmentsArea>();
                for(int i=0;i< objs.Length;++i)
                {
                    // The as cast turns an element that is not an AppointmentsArea into null
                    // instead of throwing, unlike the Array.Copy used by the other loaders.
                    areas.Add(objs[i] as AppointmentsArea);
                }
                // Sorts ascending by DisplayOrder, so areas with orders 3, 1, 2 come out as 1, 2,
                // 3. List.Sort is not stable, so areas that share a DisplayOrder may not keep the
                // retriever's order.
                areas.Sort((acol, bb) => acol.DisplayOrder.CompareTo(bb.DisplayOrder));
                // ToArray gives the field its own array, separate from the temporary list.
                this.dp = areas.ToArray();
			}else{this.dp=new AppointmentsArea[0];}
			return true;
        }

        /// <summary>
        /// Loads appointment members unsorted, keeping the order in which the retriever returned
        /// them.
        /// </summary>
        private bool LoadAppointmentsMembers()
        {
			object[]objs=appointmentsMemberRetriever.Execute();
			if(appointmentsMemberRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading AppointmentsMembers"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.dr=new AppointmentsMember[objs.Length];
				Array.Copy(objs, this.dr, this.dr.Length);
			}else{this.dr=new AppointmentsMember[0];}
			return true;
        }

        /// <summary>
        /// Loads appointment skills. On error the method logs and returns before any allocation.
        /// </summary>
        private bool LoadAppointmentsSkills()
        {
			object[]objs=appointmentsSkillRetriever.Execute();
			if(appointmentsSkillRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading AppointmentsSkills"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.du=new AppointmentsSkill[objs.Length];
				Array.Copy(objs, this.du, this.du.Length);
			}else{this.du=new AppointmentsSkill[0];}
			return true;
        }

        /// <summary>
        /// Loads the member-to-skill records. The log text names the collection so a failed run can
        /// be traced to this retriever.
        /// </summary>
        private bool LoadAppointmentsMemberSkills()
        {
			object[]objs=appointmentsMemberSkillRetriever.Execute();
			if(appointmentsMemberSkillRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading AppointmentsMembersSkills"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.dv=new AppointmentsMemberSkill[objs.Length];
				Array.Copy(objs, this.dv, this.dv.Length);
			}else{this.dv=new AppointmentsMemberSkill[0];}
			return true;
        }


        /// <summary>
        /// Loads appointment languages into their own typed array, with an empty array for a null
        /// result.
        /// </summary>
        private bool LoadAppointmentsLanguages()
        {
			object[]objs=appointmentsLanguageRetriever.Execute();
			if(appointmentsLanguageRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading AppointmentsLanguages"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.dw=new AppointmentsLanguage[objs.Length];
				Array.Copy(objs, this.dw, this.dw.Length);
			}else{this.dw=new AppointmentsLanguage[0];}
			return true;
        }

        /// <summary>
        /// Loads the member-to-language records. A wrong element type surfaces as an
        /// InvalidCastException from the copy, not as false.
        /// </summary>
        private bool LoadAppointmentsMemberLanguages()
        {
			object[]objs=appointmentsMemberLanguageRetriever.Execute();
			if(appointmentsMemberLanguageRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading AppointmentsMemberLanguages"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.dx=new AppointmentsMemberLanguage[objs.Length];
				Array.Copy(objs, this.dx, this.dx.Length);
			}else{this.dx=new AppointmentsMemberLanguage[0];}
			return true;
        }

        /// <summary>
        /// Loads appointment contexts using the same error, null and copy rules as the loaders
        /// above.
        /// </summary>
        private bool LoadAppointmentsContexts()
        {
			object[]objs=appointmentsContextRetriever.Execute();
			if(appointmentsContextRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading AppointmentsContexts"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.dq=new AppointmentsContext[objs.Length];
				Array.Copy(objs, this.dq, this.dq.Length);
			}else{this.dq=new AppointmentsContext[0];}
			return true;
        }

        /// <summary>
        /// Loads appointment relations. The result order is kept exactly as the retriever returned
        /// it.
        /// </summary>
        private bool LoadAppointmentsRelations()
        {
			object[]objs=appointmentsRelationRetriever.Execute();
			if(appointmentsRelationRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading AppointmentsRelations"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.ds=new AppointmentsRelation[objs.Length];
				Array.Copy(objs, this.ds, this.ds.Length);
			}else{this.ds=new AppointmentsRelation[0];}
			return true;
        }

        /// <summary>
        /// Loads resources. A true return means only that the retriever reported no error; the
        /// array may still be empty.
        /// </summary>
        private bool LoadResources()
        {
            object[] objs = resourceRetriever.Execute();
            if (resourceRetriever.ErrorHasOccured)
            {
                Monitoring.Log(String.Format("Aborting update process due to error occured when loading Resources"), "AdminAccess");
                return false;
            }
            if (objs != null)
            {
                this.cl = new Resource[objs.Length];
                Array.Copy(objs, this.cl, this.cl.Length);
            }
            else { this.cl = new Resource[0]; }
            return true;
        }

        /// <summary>
        /// Loads locations, replacing the field with a new array on each successful call.
        /// </summary>
        private bool LoadLocations()
        {
			object[]objs=locationRetriever.Execute();
			if(locationRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading Locations"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.cm=new Location[objs.Length];
				Array.Copy(objs, this.cm, this.cm.Length);
			}else{this.cm=new Location[0];}
			return true;
        }

        /// <summary>
        /// Loads location costs. Earlier data is kept only when the retriever flags an error.
        /// </summary>
        private bool LoadLocationCosts()
        {
			object[]objs=locationCostRetriever.Execute();
			if(locationCostRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading LocationCosts"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.cn=new LocationCost[objs.Length];
				Array.Copy(objs, this.cn, this.cn.Length);
			}else{this.cn=new LocationCost[0];}
			return true;
        }

        /// <summary>
        /// Loads topics using the same null-to-empty rule.
        /// </summary>
        private bool LoadTopics()
        {
			object[]objs=topicRetriever.Execute();
			if(topicRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading Topics"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.co=new Topic[objs.Length];
				Array.Copy(objs, this.co, this.co.Length);
			}else{this.co=new Topic[0];}
			return true;
        }

        /// <summary>
        /// Teams, and several loaders below, use the five-argument Array.Copy with both start
        /// indexes at 0. Because the destination was sized from objs, it copies the same elements
        /// as the three-argument form.
        /// </summary>
        private bool LoadTeams()
        {
			object[]objs=teamRetriever.Execute();
			if(teamRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading Teams"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.cp=new Team[objs.Length];
				// Copies objs.Length elements starting at index 0 of both arrays, so 3 results
				// fill positions 0 to 2.
				Array.Copy(objs, 0, this.cp, 0, objs.Length);
			}else{this.cp=new Team[0];}
			return true;
        }

        /// <summary>
        /// Loads roles. The caller gets false only from the retriever's error flag.
        /// </summary>
        private bool LoadRoles()
        {
			object[]objs=roleRetriever.Execute();
			if(roleRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading Roles"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.cq=new Role[objs.Length];
				Array.Copy(objs, 0, this.cq, 0, objs.Length);
			}else{this.cq=new Role[0];}
			return true;
        }

        /// <summary>
        /// Loads security contexts. Its log text uses a lowercase wording, but the category is
        /// still "AdminAccess".
        /// </summary>
        private bool LoadSecurityContexts()
        {
			object[]objs=securityContextRetriever.Execute();
			if(securityContextRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading security context"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.cr=new SecurityContext[objs.Length];
				Array.Copy(objs, 0, this.cr, 0, objs.Length);
			}else{this.cr=new SecurityContext[0];}
			return true;
        }

        /// <summary>
        /// Loads role members with the indexed copy. A null result leaves an empty array, not null.
        /// </summary>
        private bool LoadRoleMembers()
        {
			object[]objs=roleMemberRetriever.Execute();
			if(roleMemberRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading RoleMembers"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.cs=new RoleMember[objs.Length];
				Array.Copy(objs, 0, this.cs, 0, objs.Length);
			}else{this.cs=new RoleMember[0];}
			return true;
        }

        /// <summary>
        /// Loads object-security entries the same way. On error the previous array stays in the
        /// field.
        /// </summary>
        private bool LoadObjectsSecurity()
        {
			object[]objs=objectSecurityRetriever.Execute();
			if(objectSecurityRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading ObjectsSecurity"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.ct=new ObjectSecurity[objs.Length];
				Array.Copy(objs, 0, this.ct, 0, objs.Length);
			}else{this.ct=new ObjectSecurity[0];}
			return true;
        }

        /// <summary>
        /// Loads rights into a typed array sized from the result.
        /// </summary>
        private bool LoadRights()
        {
			object[]objs=rightRetriever.Execute();
			if(rightRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading Rights"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.cu=new Right[objs.Length];
				Array.Copy(objs, 0, this.cu, 0, objs.Length);
			}else{this.cu=new Right[0];}
			return true;
        }

        /// <summary>
        /// Loads skills. Each element is cast during the copy, so a non-Skill object raises an
        /// exception.
        /// </summary>
        private bool LoadSkills()
        {
			object[]objs=skillRetriever.Execute();
			if(skillRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading Skills"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.cv=new Skill[objs.Length];
				Array.Copy(objs, 0, this.cv, 0, objs.Length);
			}else{this.cv=new Skill[0];}
			return true;
        }

        /// <summary>
        /// Loads languages with the indexed Array.Copy overload.
        /// </summary>
        private bool LoadLanguages()
        {
			object[]objs=languageRetriever.Execute();
			if(languageRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading Languages"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.cw=new Language[objs.Length];
				Array.Copy(objs, 0, this.cw, 0, objs.Length);
			}else{this.cw=new Language[0];}
			return true;
        }

        /// <summary>
        /// Loads prompts. The empty-array case keeps the field non-null after any successful call.
        /// </summary>
        private bool LoadPrompts()
        {
			object[]objs=promptRetriever.Execute();
			if(promptRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading Prompts"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.cx=new Prompt[objs.Length];
				Array.Copy(objs, 0, this.cx, 0, objs.Length);
			}else{this.cx=new Prompt[0];}
			return true;
        }

        /// <summary>
        /// Reads from the team cross-point retriever into a TeamCrossPoint array.
        /// </summary>
        private bool LoadCrossPoints()
        {
			object[]objs=teamCrossPointRetriever.Execute();
			if(teamCrossPointRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading CrossPoints"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.cy=new TeamCrossPoint[objs.Length];
				Array.Copy(objs, 0, this.cy, 0, objs.Length);
			}else{this.cy=new TeamCrossPoint[0];}
			return true;
        }

        /// <summary>
        /// Loads agent-to-team records. Failure is reported by the return value only.
        /// </summary>
        private bool LoadAgentsTeams()
        {
			object[]objs=agentTeamRetriever.Execute();
			if(agentTeamRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading AgentsTeams"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.da=new AgentTeam[objs.Length];
				Array.Copy(objs, 0, this.da, 0, objs.Length);
			}else{this.da=new AgentTeam[0];}
			return true;
        }

        /// <summary>
        /// Loads agent-to-skill records with the indexed copy.
        /// </summary>
        private bool LoadAgentsSkills()
        {
			object[]objs=agentSkillRetriever.Execute();
			if(agentSkillRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading AgentsSkills"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.db=new AgentSkill[objs.Length];
				Array.Copy(objs, 0, this.db, 0, objs.Length);
			}else{this.db=new AgentSkill[0];}
			return true;
        }

        /// <summary>
        /// Reads from the activity-qualification-exclusion retriever. A null result gives an empty
        /// array.
        /// </summary>
        private bool LoadQualificationsExclusions()
        {
			object[]objs=activityQualificationExclusionRetriever.Execute();
			if(activityQualificationExclusionRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading QualificationsExclusions"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.dc=new ActivityQualificationExclusion[objs.Length];
				Array.Copy(objs, 0, this.dc, 0, objs.Length);
			}else{this.dc=new ActivityQualificationExclusion[0];}
			return true;
        }

        /// <summary>
        /// Loads agent languages. This loader and the three after it go back to the three-argument
        /// Array.Copy.
        /// </summary>
        private bool LoadAgentsLanguages()
        {
			object[]objs=agentLanguageRetriever.Execute();
			if(agentLanguageRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading AgentsLanguages"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.dd=new AgentLanguage[objs.Length];
				Array.Copy(objs, this.dd, this.dd.Length);
			}else{this.dd=new AgentLanguage[0];}
			return true;
        }

        /// <summary>
        /// Loads activity-to-skill records, sized and copied from the retriever's result.
        /// </summary>
        private bool LoadActivitiesSkills()
        {
			object[]objs=activitySkillRetriever.Execute();
			if(activitySkillRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading ActivitiesSkills"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.de=new ActivitySkill[objs.Length];
				Array.Copy(objs, this.de, this.de.Length);
			}else{this.de=new ActivitySkill[0];}
			return true;
        }

        /// <summary>
        /// Loads activity-to-language records. An error leaves the existing array untouched.
        /// </summary>
        private bool LoadActivitiesLanguages()
        {
			object[]objs=activityLanguageRetriever.Execute();
			if(activityLanguageRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading ActivitiesLanguages"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.df=new ActivityLanguage[objs.Length];
				Array.Copy(objs, this.df, this.df.Length);
			}else{this.df=new ActivityLanguage[0];}
			return true;
        }

        /// <summary>
        /// Loads activity-to-queue records using the same null-to-empty rule.
        /// </summary>
        private bool LoadActivitiesQueues()
        {
			object[]objs=activityQueueRetriever.Execute();
			if(activityQueueRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading ActivitiesQueues"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.dg=new ActivityQueue[objs.Length];
				Array.Copy(objs, this.dg, this.dg.Length);
			}else{this.dg=new ActivityQueue[0];}
			return true;
        }

        /// <summary>
        /// Loads agents with the indexed copy. Their order is the retriever's order.
        /// </summary>
        private bool LoadAgents()
        {
			object[]objs=agentRetriever.Execute();
			if(agentRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading Agents"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.cz=new Agent[objs.Length];
				Array.Copy(objs, 0, this.cz, 0, objs.Length);
			}else{this.cz=new Agent[0];}
			return true;
        }

        /// <summary>
        /// Loads preprocessors. On success the field holds a new array even if the content is
        /// unchanged.
        /// </summary>
        private bool LoadPreprocessors()
        {
			object[]objs=preprocessorRetriever.Execute();
			if(preprocessorRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading Preprocessors"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.dk=new Preprocessor[objs.Length];
				Array.Copy(objs, 0, this.dk, 0, objs.Length);
			}else{this.dk=new Preprocessor[0];}
			return true;
        }

        /// <summary>
        /// Loads plugins using the same error, null and copy handling as the loaders above.
        /// </summary>
        private bool LoadPlugins()
        {
			object[]objs=pluginRetriever.Execute();
			if(pluginRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading Plugins"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.dl=new Plugin[objs.Length];
				Array.Copy(objs, 0, this.dl, 0, objs.Length);
			}else{this.dl=new Plugin[0];}
			return true;
        }

        /// <summary>
        /// Loads activities into an Activity array.
        /// </summary>
        private bool LoadActivities()
        {
			object[]objs=activityRetriever.Execute();
			if(activityRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading Activities"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.dh=new Activity[objs.Length];
				Array.Copy(objs, 0, this.dh, 0, objs.Length);
			}else{this.dh=new Activity[0];}
			return true;
        }

        /// <summary>
        /// Loads inbound activities into a separate InboundActivity array, distinct from the one
        /// filled by the general activity loader.
        /// </summary>
        private bool LoadInboundActivities()
        {
			object[]objs=inboundActivityRetriever.Execute();
			if(inboundActivityRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading InboundActivities"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.di=new InboundActivity[objs.Length];
				Array.Copy(objs, 0, this.di, 0, objs.Length);
			}else{this.di=new InboundActivity[0];}
			return true;
        }

        /// <summary>
        /// Loads outbound activities with the same steps as the inbound loader, writing a different
        /// field.
        /// </summary>
        private bool LoadOutboundActivities()
        {
			object[]objs=outboundActivityRetriever.Execute();
			if(outboundActivityRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading OutboundActivities"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.dj=new OutboundActivity[objs.Length];
				Array.Copy(objs, 0, this.dj, 0, objs.Length);
			}else{this.dj=new OutboundActivity[0];}
			return true;
        }

        /// <summary>
        /// Loads AmdSettings records. Like every loader here, it returns true on success, including
        /// when the retriever found nothing.
        /// </summary>
        private bool LoadAmdSettings()
        {
			object[]objs=amdSettingsRetriever.Execute();
			if(amdSettingsRetriever.ErrorHasOccured)
			{
				Monitoring.Log(String.Format("Aborting update process due to error occured when loading AmdSettings"),"AdminAccess");
				return false;
			}
			if(objs!= null) 
			{
				this.dm=new AmdSettings[objs.Length];
				Array.Copy(objs, 0, this.dm, 0, objs.Length);
			}else{this.dm=new AmdSettings[0];}
			return true;
		}
    }
}
