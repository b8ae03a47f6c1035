/*
 * Builds the text replies the agenda client receives for appointment and participant requests.
 * RetrieveInfo reads RequestType and Request from agendaManagerInfo.System.UrlCommands and appends
 * the output of one builder to the reply. Each builder writes a line-based protocol of
 * "RequestType:[...]" entries and "//----" markers into a StringBuilder. The builders that query
 * data open a connection for the tenant in agendaManagerInfo.Context, switch to that tenant's
 * catalog, run a stored procedure and turn each row into HTML fragments. All input comes from the
 * shared agendaManagerInfo, so member, context, dates and appointment ids must be set before any
 * builder runs.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;

namespace A
{
	using ZalriRex.AgendaServer;

	#region Application

	partial class CK : ZalriRex.ApplicationServer.BaseApplication, ILegacyAuthorization
	{
		#region Load Appointments

		/// <summary>
		/// Builds a readable dump of the parameters a load will use: the selection window both as
		/// milliseconds and as "yyyyMMdd HH:mm:ss.fff" text, plus the context and member ids.
		/// </summary>
		private string LoadAppointmentsHeader()
		{
			System.Text.StringBuilder sbRetVal = new System.Text.StringBuilder();

			try
			{
				// ------------------ HEADER ---------------------------

				sbRetVal.Append("PritaRio: Belnolia.AgendaServer.IAgendaService.LoadAppointments:");

				sbRetVal.Append("\r\n\r\nSending Parameters:");
				sbRetVal.Append("\r\n");
				sbRetVal.Append("\r\n----------------------------------");
				// The two selection dates are shown as milliseconds elapsed from epoch.
				sbRetVal.AppendFormat("\r\nSelectionFromDate.....: {0}", (agendaManagerInfo.System.SelectionFromDate - epoch).TotalMilliseconds);
				sbRetVal.AppendFormat("\r\nSelectionToDate.......: {0}", (agendaManagerInfo.System.SelectionToDate - epoch).TotalMilliseconds);
				// A missing Context or Member prints an empty id instead of throwing.
				sbRetVal.AppendFormat("\r\nContextId.............: {0}", (agendaManagerInfo.Context == null ? "" : agendaManagerInfo.Context.Id));
				sbRetVal.AppendFormat("\r\nMemberId..............: {0}", (agendaManagerInfo.Member == null ? "" : agendaManagerInfo.Member.Id));
				sbRetVal.AppendFormat("\r\n ");
				sbRetVal.AppendFormat("\r\nFilterOnDate..........: {0}", agendaManagerInfo.System.SelectionFromDate.ToString("yyyyMMdd HH:mm:ss.fff"));
				sbRetVal.AppendFormat("\r\n ");
				sbRetVal.AppendFormat("\r\nSelectionToDate.......: {0}", agendaManagerInfo.System.SelectionToDate.ToString("yyyyMMdd HH:mm:ss.fff"));
				sbRetVal.Append("\r\n");
				sbRetVal.Append("\r\n----------------------------------\r\n");
			}
			catch (Exception ex)
			{
				// Any failure is logged at Info level and the text appended so far is still
				// returned, so callers always get a string.
				Tools.Log("PritaRio: Header Error: " + ex, Tools.LogType.Info);
			}
			return sbRetVal.ToString();
		}

		#endregion

		#region Retrieve Info
		/// <summary>
		/// Picks a builder from RequestType and, where needed, Request, and returns its text. When
		/// RequestType is absent or no combination matches, the result is an empty string.
		/// </summary>
		string RetrieveInfo()
		{
			StringBuilder sbRetour = new StringBuilder();

			if (agendaManagerInfo.System.UrlCommands.ContainsKey("RequestType"))
			{
				// Both values are compared after ToLower, so "Request_Appointments" and
				// "request_appointments" select the same branch.
				if (agendaManagerInfo.System.UrlCommands["RequestType"].ToLower() == "request_appointments")
				{
					sbRetour.Append(Load_Appointments());
				}
				else if (agendaManagerInfo.System.UrlCommands["RequestType"].ToLower() == "get_participant")
				{
					if (agendaManagerInfo.System.UrlCommands["Request"].ToLower() == "loadparticipant")
					{
						sbRetour.Append(LoadParticipant());
					}
					else if (agendaManagerInfo.System.UrlCommands["Request"].ToLower() == "loadparticipantandskill")
					{
						// The "loadparticipantandskill" request calls StoreRequestedAppointment
						// under both get_participant and get_appointments.
						sbRetour.Append(StoreRequestedAppointment());
					}
				}
				else if (agendaManagerInfo.System.UrlCommands["RequestType"].ToLower() == "get_appointments")
				{
					if (agendaManagerInfo.System.UrlCommands["Request"].ToLower() == "loadparticipant")
					{
						sbRetour.Append(LoadAppointment());
					}
					else if (agendaManagerInfo.System.UrlCommands["Request"].ToLower() == "loadparticipantandskill")
					{
						sbRetour.Append(StoreRequestedAppointment());
					}
				}
				else if (agendaManagerInfo.System.UrlCommands["RequestType"].ToLower() == "do_action")
				{
					if (agendaManagerInfo.System.UrlCommands["Request"].ToLower() == "loadparticipant")
					{
						// Under do_action, "loadparticipant" loads every id in AppointmentIds, not
						// only the first one.
						sbRetour.Append(LoadAppointments());
					}
					else if (agendaManagerInfo.System.UrlCommands["Request"].ToLower() == "deleteappointment")
					{
						// The list is loaded only after DeleteRequestedAppointments() returns, so the response is read after
						// that call.
						DeleteRequestedAppointments();
						sbRetour.Append(Load_Appointments());
					}
				}
			}
			return sbRetour.ToString();
		}

		#endregion

		#region GetAppointments

		/// <summary>
		/// Lists the member's appointments grouped by day, one HTML row per appointment. It always
		/// starts with the column header block, so even an early return gives the client a
		/// well-formed start.
		/// </summary>
		string Load_Appointments()
		{
			StringBuilder sbRetour = new StringBuilder();
			SqlConnection cnn = null;
			try
			{
				sbRetour.Append("//--------------------------------------------------------------------------------------------\n");
				sbRetour.Append("//----Begin of LoadAppointments\n");
				sbRetour.Append("//--------------------------------------------------------------------------------------------\n");
				sbRetour.Append("//----Columns:\n");
				sbRetour.Append("//----   MAppointmentCategory\n");
				sbRetour.Append("//----   MCAMPAIGNNAME\n");
				sbRetour.Append("//----   MDateCreated\n");
				sbRetour.Append("//----   MSTOPDATE\n");
				sbRetour.Append("//----   MACTIONERID\n");
				sbRetour.Append("//----   MINTERACTIONID\n");
				sbRetour.Append("//----   MPERSONID\n");
				sbRetour.Append("//--------------------------------------------------------------------------------------------");
				sbRetour.Append("\n");
				sbRetour.Append("//----End of Parent Array");

				// With no member or no context there is nothing to query, so only the header block
				// is returned.
				if (agendaManagerInfo.Member == null)
				{
					return sbRetour.ToString();
				}

				if (agendaManagerInfo.Context == null)
				{
					return sbRetour.ToString();
				}

				// The connection is created without a catalog and moved to the tenant's catalog
				// after Open; ChangeDatabase needs an open connection, so these two steps must
				// stay in this order.
				cnn = connectionProperties.CreateConnectionNoInitialCatalog(agendaManagerInfo.Context.Id);
				SqlConnectionExtension.MonitorConnection(cnn);
				cnn.Open();

				cnn.ChangeDatabase(connectionProperties.GetInitialCatalog(agendaManagerInfo.Context.Id));

				sbRetour.Append("RequestType:[Compact_Appointments]\n");
				sbRetour.Append("RequestType:{[u].[ArraySize]:[1]}\n");

				SqlCommand cmd = cnn.CreateCommand();

				cmd.CommandType = System.Data.CommandType.StoredProcedure;
				cmd.CommandText = "[Dsp.Appointment.Select]";

				cmd.Parameters.AddWithValue("@MemberId", agendaManagerInfo.Member.Id);

				// With FilterOnDate false, only @FromDate is sent, set to local midnight of today,
				// and @ToDate is not passed at all.
				if (agendaManagerInfo.System.FilterOnDate)
				{
					cmd.Parameters.AddWithValue("@FromDate", agendaManagerInfo.System.SelectionFromDate);
					cmd.Parameters.AddWithValue("@ToDate", agendaManagerInfo.System.SelectionToDate);
				}
				else
				{
					cmd.Parameters.AddWithValue("@FromDate", DateTime.Now.Date);
				}

				SqlDataReader r = cmd.ExecuteReader();

				try
				{
					string dtCurrent = "";
					bool bFirst = true;

					int iRow = 0;

					// Rows are grouped on MDateCreatedDay; each change of value closes the
					// previous group, except before the first one, and opens a new one. Grouping
					// looks only at adjacent rows, so two rows of the same day separated by
					// another day produce two groups.
					while (r.Read())
					{
						if (dtCurrent != r["MDateCreatedDay"].ToString())
						{
							if (!bFirst)
							{
								sbRetour.AppendLine("//--------------------------------------------------------------------------------------------");
								sbRetour.AppendLine("//----End of Parent Array");
							}

							bFirst = false;

							dtCurrent = r["MDateCreatedDay"].ToString();

							// The group heading uses the MDateCreated of the first row of that
							// group, printed as a short date in the current culture.
							DateTime dt = (DateTime)r["MDateCreated"];
							sbRetour.AppendFormat("RequestType:[u].[MDateCreated]:[{0}]\n", dt.ToShortDateString());

							sbRetour.AppendLine("//--------------------------------------------------------------------------------------------");
							sbRetour.AppendLine("//----Begin occurence of Parent Array");

							// RESET THE ROW COUNTER
							iRow = 0;
						}

						string sRowClass = "appt-row";

						// Even row numbers get "appt-row" and odd ones "appt-row2"; with three
						// rows in one day that gives appt-row, appt-row2, appt-row.
						if (((iRow % 2) == 1))
						{
							sRowClass = "appt-row2";
						}

						// A failure inside one row is logged and the loop goes on with the next
						// row; any lines already appended for the failed row stay in the output.
						try
						{
							if (String.IsNullOrEmpty(r["MAppointmentCategory"].ToString()))
							{
								sbRetour.AppendFormat("RequestType:[u].[MAppointmentCategory]:[<div class='{0}'> <div class='appt-category'>]\n", sRowClass);
								// When the category is empty, the one-argument MemberDescription
								// and MemberMailbox overloads are used; otherwise the two-argument
								// overloads are called with false. In both cases the person id
								// becomes the span id.
								sbRetour.AppendFormat("RequestType:[u].[MAppointmentCategory]:[<span id='{2}' title='{0}'>{1}</span>]\n", MemberDescription(r["MPERSONID"].ToString()), MemberMailbox(r["MPERSONID"].ToString()), r["MPERSONID"].ToString());
							}
							else
							{
								sbRetour.AppendFormat("RequestType:[u].[MAppointmentCategory]:[<div class='{0}'> <div class='appt-category'>]\n", sRowClass);
								sbRetour.AppendFormat("RequestType:[u].[MAppointmentCategory]:[<span id='{2}' title='{0}'>{1}</span>]\n", this.MemberDescription(r["MPERSONID"].ToString(), false), MemberMailbox(r["MPERSONID"].ToString(), false), r["MPERSONID"].ToString());
							}

							string sValue = r["MCAMPAIGNNAME"].ToString();

							// An empty value becomes &nbsp; so the div still takes up space on the
							// page.
							if (String.IsNullOrEmpty(sValue))
							{
								sValue = "&nbsp;";
							}

							sbRetour.AppendFormat("RequestType:[u].[MCAMPAIGNNAME]:[<div class='appt-campaign'>{0}</div>]\n", sValue);

							DateTime dtT = (DateTime)r["MDateCreated"];
							// The start shows only the short time, since the day is already in the
							// group heading.
							sbRetour.AppendFormat("RequestType:[u].[MDateCreated]:[<div class='appt-beginhour'>{0}</div>]\n", dtT.ToShortTimeString());

							dtT = (DateTime)r["MSTOPDATE"];
							// The stop date is printed with the full default DateTime format, date
							// included, unlike the start.
							sbRetour.AppendFormat("RequestType:[u].[MSTOPDATE]:[<div class='appt-stophour'>{0}</div>]\n", dtT.ToString());

							sbRetour.AppendFormat("RequestType:[u].[EndDiv]:[</div>]\n");

							sValue = r["MACTIONERID"].ToString();

							if (String.IsNullOrEmpty(sValue))
							{
								sValue = "&nbsp;";
							}

							sbRetour.AppendFormat("RequestType:[u].[MACTIONERID]:[<div class='appt-actioner'>{0}</div>]\n", sValue);

							sValue = r["MINTERACTIONID"].ToString();

							if (String.IsNullOrEmpty(sValue))
							{
								sValue = "&nbsp;";
							}

							sbRetour.AppendFormat("RequestType:[u].[MINTERACTIONID]:[<div class='appt-interactionid'>{0}</div>]\n", sValue);

							sbRetour.AppendFormat("RequestType:[u].[MPERSONID]:[<div class='appt-personid'>{0}</div>]\n", r["MPERSONID"].ToString());

							sbRetour.AppendLine("RequestType:[u].[EndDiv]:[</div>]");
						}
						catch (Exception ex)
						{
							Monitoring.Log("LoadAppointments Error: " + ex);
						}

						// The counter moves on even after a failed row, so the colour of the next
						// row still alternates.
						iRow++;
					} // End of the  main while

					// The last group is closed only when at least one row was read; with no rows
					// the output ends right after the two ArraySize lines.
					if (!bFirst)
					{
						sbRetour.Append("//--------------------------------------------------------------------------------------------");
						sbRetour.Append("//----End of Parent Array");
					}

					sbRetour.Append("//----End of Load_Appointments\n");
					return sbRetour.ToString();
				}
				catch (Exception re)
				{
					// A failure while reading ends the list early: it is logged and the text built
					// so far is returned with the closing marker.
					Monitoring.Log("LoadAppointments Error: " + re);

					sbRetour.Append("//----End of Load_Appointments\n");
					return sbRetour.ToString();
				}
				finally
				{
					try
					{
						// Errors from closing the reader are ignored, so they can never replace
						// the value being returned.
						r.Close();
					}
					catch
					{
					}
				}
			}
			catch (Exception ex)
			{
				// Failures while opening the connection or running the command end up here and
				// return the header with the closing marker.
				Monitoring.Log("LoadAppointments Error: " + ex);

				sbRetour.Append("//----End of Load_Appointments\n");
				return sbRetour.ToString();
			}
			finally
			{
				try
				{
					// The empty catch also covers the case where cnn was never assigned, as on the
					// early returns when Member or Context is null.
					cnn.Close();
				}
				catch
				{
				}
			}

		}

		#endregion

		#region LondParticipant

		/// <summary>
		/// Returns a participant configuration template with no database access: member and tenant
		/// ids, the member description and every field with an empty value.
		/// </summary>
		string LoadParticipant()
		{
			StringBuilder sbRetour = new StringBuilder();

			try
			{
				sbRetour.AppendLine("//--------------------------------------------------------------------------------------------");
				sbRetour.AppendLine("//----Begin of LondParticipant");

				// Member and Context are used without a null check; if either is null, the catch
				// logs the exception and returns the lines already built plus the closing marker.
				sbRetour.AppendFormat("RequestType:[MUserId]:[{0}]\n", agendaManagerInfo.Member.Id);
				sbRetour.AppendFormat("RequestType:[MTenant]:[{0}]\n", agendaManagerInfo.Context.Id);

				sbRetour.AppendLine("RequestType:[Server_Definition]:[PritaRio]");
				sbRetour.AppendLine("RequestType:[ValuesArraySize]:[0]");
				sbRetour.AppendLine("RequestType:[Permissions]:[0]");
				sbRetour.AppendLine("RequestType:{[ParticipantName]:[]}");
				sbRetour.AppendFormat("RequestType:{{[ParticipantDescription]:[{0}]}}\n", agendaManagerInfo.Member.Description);

				sbRetour.AppendLine("//----Begin of Field");
				sbRetour.AppendLine("RequestType:[Field]:[MDateCreated]");
				sbRetour.AppendLine("RequestType:[Value]:[]");
				sbRetour.AppendLine("//----End of Value");
				sbRetour.AppendLine("//--------------------------------------------------------------------------------------------");

				sbRetour.AppendLine("//----Begin of Field");
				sbRetour.AppendLine("RequestType:[Field]:[MSTOPDATE]");
				sbRetour.AppendLine("RequestType:[Value]:[]");
				sbRetour.AppendLine("//----End of Value");
				sbRetour.AppendLine("//--------------------------------------------------------------------------------------------");

				sbRetour.AppendLine("//----Begin of Field");
				sbRetour.AppendLine("RequestType:[Field]:[MPhoneRegionCode]");
				sbRetour.AppendLine("RequestType:[Value]:[]");
				sbRetour.AppendLine("//----End of Value");
				sbRetour.AppendLine("//--------------------------------------------------------------------------------------------");

				sbRetour.AppendLine("//----Begin of Field");
				sbRetour.AppendLine("RequestType:[Field]:[MPhoneCityCode]");
				sbRetour.AppendLine("RequestType:[Value]:[]");
				sbRetour.AppendLine("//----End of Value");
				sbRetour.AppendLine("//--------------------------------------------------------------------------------------------");

				sbRetour.AppendLine("//----Begin of Field");
				sbRetour.AppendLine("RequestType:[Field]:[MPhoneAreaCode]");
				sbRetour.AppendLine("RequestType:[Value]:[]");
				sbRetour.AppendLine("//----End of Value");
				sbRetour.AppendLine("//--------------------------------------------------------------------------------------------");

				sbRetour.AppendLine("//----Begin of Field");
				sbRetour.AppendLine("RequestType:[Field]:[MPhoneInternalPrefix]");
				sbRetour.AppendLine("RequestType:[Value]:[]");
				sbRetour.AppendLine("//----End of Value");
				sbRetour.AppendLine("//--------------------------------------------------------------------------------------------");

				sbRetour.AppendLine("//----Begin of Field");
				sbRetour.AppendLine("RequestType:[Field]:[MPhoneNumber]");
				sbRetour.AppendLine("RequestType:[Value]:[]");
				// The start of work is a fixed 08:00:00, not taken from any stored setting.
				sbRetour.AppendLine("RequestType:{[StartOfWork]:[08:00:00]}");
				sbRetour.AppendLine("//--------------------------------------------------------------------------------------------");

				sbRetour.AppendLine("//----Begin of Field");
				sbRetour.AppendLine("//----End of Value");
				sbRetour.AppendLine("RequestType:{[Mark_For_Delete_Color]:[rgb(180, 130, 130)]}");
				sbRetour.AppendLine("//----End of Load_UserConfig");
				sbRetour.AppendLine("//--------------------------------------------------------------------------------------------");
				sbRetour.AppendLine("//----End of LondParticipant");
			}
			catch (Exception ex)
			{
				Monitoring.Log("LondParticipant Error: " + ex);

				sbRetour.Append("//----End of LondParticipant\n");
			}

			return sbRetour.ToString();
		}

		#endregion

		#region LoadAppointment

		/// <summary>
		/// Loads the first id in AppointmentIds and returns it as a configuration block with its
		/// dates and a phone number split into parts.
		/// </summary>
		string LoadAppointment()
		{
			StringBuilder sbRetour = new StringBuilder();
			SqlConnection cnn = null;

			string compareString = "appt-id";

			// Dates are sent as milliseconds since this base, which has an unspecified
			// DateTimeKind, so no time zone conversion takes place.
			DateTime baseTime = new DateTime(1970, 1, 1);

			try
			{
				// The three checks run in this order, and each returns the same "Nothing to Load"
				// message with no exception text.
				if (agendaManagerInfo.System.AppointmentIds.Length == 0)
				{
					return FailureText("Nothing to Load", compareString, "");
				}

				if (agendaManagerInfo.Context == null)
				{
					return FailureText("Nothing to Load", compareString, "");
				}

				if (agendaManagerInfo.Member == null)
				{
					return FailureText("Nothing to Load", compareString, "");
				}

				cnn = connectionProperties.CreateConnectionNoInitialCatalog(agendaManagerInfo.Context.Id);
				SqlConnectionExtension.MonitorConnection(cnn);
				cnn.Open();

				cnn.ChangeDatabase(connectionProperties.GetInitialCatalog(agendaManagerInfo.Context.Id));

				SqlCommand cmd = cnn.CreateCommand();

				cmd.CommandType = System.Data.CommandType.StoredProcedure;
				cmd.CommandText = "[Dsp.Appointment.Select.SingleItem_store]";

				// Only the first id is loaded; any further ids are ignored here. If the procedure
				// returns no row, the result is an empty string rather than the FailureText(...) message.
				SqlParameter paramAppointmentId = cmd.Parameters.AddWithValue("@AppointmentId", agendaManagerInfo.System.AppointmentIds[0]);

				SqlDataReader r = cmd.ExecuteReader();

				// Only the first row is read; any further rows the procedure returns are ignored.
				if (r.Read())
				{
					DateTime dateCreated = (DateTime)r["MDateCreated"];
					DateTime stopDate = (DateTime)r["MSTOPDATE"];

					string fullPhoneNumber = r["MPhoneNumberStore"].ToString();

					// The stored number is split on a backslash and the part after the first
					// backslash is split on '-'. For "p\a-b-c-d-e-f-g" the dash parts are a to g:
					// region b, city c, area d, internal prefix e and number "fg", while "a" and
					// any text after a second backslash are dropped.
					string[] splittedDialingString = fullPhoneNumber.Split('\\');

					string region = "";
					string state = "";
					string zone = "";
					string internalprefix = "";
					string number = "";

					if (splittedDialingString.Length > 1)
					{
						string[] splittedDialingStringWithoutPrefix = splittedDialingString[1].Split('-');

						if (splittedDialingStringWithoutPrefix.Length <= 1)
						{
							// With no dash after the backslash, the whole part becomes the number;
							// with two to five dash parts, the number stays empty.
							number = String.Join("", splittedDialingStringWithoutPrefix);
						}
						if (splittedDialingStringWithoutPrefix.Length > 1)
						{
							region = splittedDialingStringWithoutPrefix[1];
						}

						if (splittedDialingStringWithoutPrefix.Length > 2)
						{
							state = splittedDialingStringWithoutPrefix[2];
						}
						if (splittedDialingStringWithoutPrefix.Length > 3)
						{
							zone = splittedDialingStringWithoutPrefix[3];
						}
						if (splittedDialingStringWithoutPrefix.Length > 4)
						{
							internalprefix = splittedDialingStringWithoutPrefix[4];
						}
						if (splittedDialingStringWithoutPrefix.Length > 5)
						{
							// Parts from index 5 on are joined without a separator, so "f" and "g"
							// become "fg".
							number = String.Join("", splittedDialingStringWithoutPrefix, 5, splittedDialingStringWithoutPrefix.Length - 5);
						}
					}
					else
					{
						// Without a backslash the whole stored value is used as the number and
						// every other part stays empty.
						number = fullPhoneNumber;
					}

					sbRetour.AppendLine("//--------------------------------------------------------------------------------------------");
					sbRetour.AppendLine("//----Begin of Config");

					sbRetour.AppendFormat("RequestType:[MUserId]:[{0}]\n", agendaManagerInfo.Member.Id);
					sbRetour.AppendFormat("RequestType:[MTenant]:[{0}]\n", agendaManagerInfo.Context.Id);
					sbRetour.AppendFormat("RequestType:[MAppointmentId]:[{0}]\n", agendaManagerInfo.System.AppointmentIds[0]);
					// For a creation time of 1970-01-02 00:00:00 this prints 86400000.
					sbRetour.AppendFormat("RequestType:[MDateCreated]:[{0}]\n", dateCreated.Subtract(baseTime).TotalMilliseconds);
					sbRetour.AppendFormat("RequestType:[MSTOPDATE]:[{0}]\n", stopDate.Subtract(baseTime).TotalMilliseconds);

					sbRetour.AppendFormat("RequestType:[Permissions]:[0]");
					sbRetour.AppendLine("RequestType:{[ParticipantName]:[]}");
					sbRetour.AppendFormat("RequestType:{{[ParticipantDescription]:[{0}]}}\n", agendaManagerInfo.Member.Description);

					sbRetour.AppendLine("//----Begin of Field");
					sbRetour.AppendLine("RequestType:[Field]:[MDateCreated]");
					// The same dates are sent again as "dd/MM/yyyy HH:mm:ss" text for the field
					// values.
					sbRetour.AppendFormat("RequestType:[u].[MDateCreated]:[{0}]\n", dateCreated.ToString("dd/MM/yyyy HH:mm:ss"));
					sbRetour.AppendLine("//----End of Value");
					sbRetour.AppendLine("//--------------------------------------------------------------------------------------------");

					sbRetour.AppendLine("//----Begin of Field");
					sbRetour.AppendLine("RequestType:[Field]:[MSTOPDATE]");
					sbRetour.AppendFormat("RequestType:[u].[MSTOPDATE]:[{0}]\n", stopDate.ToString("dd/MM/yyyy HH:mm:ss"));
					sbRetour.AppendLine("//----End of Value");
					sbRetour.AppendLine("//--------------------------------------------------------------------------------------------");

					sbRetour.AppendLine("//----Begin of Field");
					sbRetour.AppendLine("RequestType:[Field]:[MPhoneRegionCode]");
					sbRetour.AppendFormat("RequestType:[u].[MPhoneRegionCode]:[{0}]\n", region);
					sbRetour.AppendLine("//----End of Value");
					sbRetour.AppendLine("//--------------------------------------------------------------------------------------------");

					sbRetour.AppendLine("//----Begin of Field");
					sbRetour.AppendLine("RequestType:[Field]:[MPhoneCityCode]");
					sbRetour.AppendFormat("RequestType:[u].[MPhoneCityCode]:[{0}]\n", state);
					sbRetour.AppendLine("//----End of Value");
					sbRetour.AppendLine("//--------------------------------------------------------------------------------------------");

					sbRetour.AppendLine("//----Begin of Field");
					sbRetour.AppendLine("RequestType:[Field]:[MPhoneAreaCode]");
					sbRetour.AppendFormat("RequestType:[u].[MPhoneAreaCode]:[{0}]\n", zone);
					sbRetour.AppendLine("//----End of Value");
					sbRetour.AppendLine("//--------------------------------------------------------------------------------------------");

					sbRetour.AppendLine("//----Begin of Field");
					sbRetour.AppendLine("RequestType:[Field]:[MPhoneInternalPrefix]");
					sbRetour.AppendFormat("RequestType:[u].[MPhoneInternalPrefix]:[{0}]\n", internalprefix);
					sbRetour.AppendLine("//----End of Value");
					sbRetour.AppendLine("//--------------------------------------------------------------------------------------------");

					sbRetour.AppendLine("//----Begin of Field");
					sbRetour.AppendLine("RequestType:[Field]:[MPhoneNumber]");
					sbRetour.AppendFormat("RequestType:[u].[MPhoneNumber]:[{0}]\n", number);
					sbRetour.AppendLine("RequestType:{[StartOfWork]:[08:00:00]}");
					sbRetour.AppendLine("//--------------------------------------------------------------------------------------------");

					sbRetour.AppendLine("//----Begin of Field");
					sbRetour.AppendLine("//----End of Value");
					sbRetour.AppendLine("RequestType:{[Mark_For_Confirm_Color]:[rgb(130, 130, 180)]}");
					sbRetour.AppendLine("//----End of Load_UserConfig");
					sbRetour.AppendLine("//--------------------------------------------------------------------------------------------");
					sbRetour.AppendLine("//----End of LondParticipant");
				}

				return sbRetour.ToString();
			}
			catch (Exception ex)
			{
				Monitoring.Log("LoadAppointment Error: " + ex);

				// Any failure, including one in the phone split or a date cast, returns "Nothing
				// to Load" with the exception text attached.
				return FailureText("Nothing to Load", compareString, ex.ToString());
			}
			finally
			{
				try
				{
					cnn.Close();
				}
				catch
				{
				}
			}
		}

		#endregion

		#region LoadAppointments

		/// <summary>
		/// Loads every requested appointment in one stored procedure call and returns a config
		/// block followed by one HTML row per returned appointment.
		/// </summary>
		string LoadAppointments()
		{
			StringBuilder sbRetour = new StringBuilder();
			SqlConnection cnn = null;

			string compareString = "appt-id";

			try
			{
				if (agendaManagerInfo.System.AppointmentIds.Length == 0)
				{
					return FailureText("Nothing to Load", compareString, "");
				}

				if (agendaManagerInfo.Context == null)
				{
					return FailureText("Nothing to Load", compareString, "");
				}

				if (agendaManagerInfo.Member == null)
				{
					return FailureText("Nothing to Load", compareString, "");
				}

				// These checks run before any output, so an empty or incomplete request gets only
				// the FailureText(...) message.
				sbRetour.Append("//----Begin of LoadAppointments\n");

				// The suffix depends on the count: 1 id gives "Receiving 1 Appointment" and 3 ids
				// give "Receiving 3 Appointments".
				sbRetour.AppendFormat("RequestType:{{[u].[ArraySizeStart]:[Receiving {0} Appointment{1}]}}\n", agendaManagerInfo.System.AppointmentIds.Length, agendaManagerInfo.System.AppointmentIds.Length > 1 ? "s" : "");

				sbRetour.AppendLine("//----Begin of Config");

				sbRetour.AppendFormat("RequestType:[MUserId]:[{0}]\n", agendaManagerInfo.Member.Id);
				sbRetour.AppendFormat("RequestType:[MTenant]:[{0}]\n", agendaManagerInfo.Context.Id);

				// The id list is sent to the client joined with the same separator that is later
				// passed to the procedure.
				sbRetour.AppendFormat("RequestType:[MAppointmentId]:[{0}]\n", string.Join(listSeparator.ToString(), agendaManagerInfo.System.AppointmentIds));

				sbRetour.AppendFormat("RequestType:[Permissions]:[0]");
				sbRetour.AppendFormat("RequestType:[Permissions]:[31]\n");

				sbRetour.AppendLine("RequestType:{[StartOfWork]:[08:00:00]}");
				sbRetour.Append("//----End of Parent Array");

				sbRetour.Append("//--------------------------------------------------------------------------------------------\n");
				sbRetour.Append("//----Begin of LoadAppointments\n");
				sbRetour.Append("//--------------------------------------------------------------------------------------------\n");
				sbRetour.Append("//----Columns:\n");
				sbRetour.Append("//----   MAppointmentCategory (compact)\n");
				sbRetour.Append("//----   MCAMPAIGNNAME\n");
				sbRetour.Append("//----   MDateCreated\n");
				sbRetour.Append("//----   MSTOPDATE, MINTERACTIONID\n");
				sbRetour.Append("//----   MPERSONID\n");
				sbRetour.Append("//--------------------------------------------------------------------------------------------");
				sbRetour.Append("\n");
				sbRetour.Append("//----End of Parent Array");

				cnn = connectionProperties.CreateConnectionNoInitialCatalog(agendaManagerInfo.Context.Id);
				SqlConnectionExtension.MonitorConnection(cnn);
				cnn.Open();

				cnn.ChangeDatabase(connectionProperties.GetInitialCatalog(agendaManagerInfo.Context.Id));

				sbRetour.Append("RequestType:[Appointments]\n");
				sbRetour.Append("RequestType:{[u].[ArraySize]:[1]}\n");

				SqlCommand cmd = cnn.CreateCommand();

				cmd.CommandType = System.Data.CommandType.StoredProcedure;
				cmd.CommandText = "[Dsp.Appointment.Select.SingleItem_store]";

				// All ids go to the procedure as one string joined with listSeparator. Splitting it is left to
				// the procedure.
				cmd.Parameters.AddWithValue("@AppointmentId", string.Join(listSeparator.ToString(), agendaManagerInfo.System.AppointmentIds));

				SqlDataReader r = cmd.ExecuteReader();

				// All rows go into a single parent group; unlike Load_Appointments, no grouping by
				// day is done here.
				sbRetour.AppendLine("//----Begin occurence of Parent Array");

				int iRow = 0;

				// No row has its own try block, so an error in any row jumps to the outer catch.
				while (r.Read())
				{
					string sRowClass = "appt-row";

					if (((iRow % 2) == 1))
					{
						sRowClass = "appt-row2";
					}

					// Both branches emit the same two lines, and the category value itself is not
					// written in this list.
					if (String.IsNullOrEmpty(r["MAppointmentCategory"].ToString()))
					{
						sbRetour.AppendFormat("RequestType:[u].[MAppointmentCategory]:[<div class='{0}'> <div class='appt-category'>]\n", sRowClass);
						sbRetour.AppendFormat("RequestType:[u].[MAppointmentCategory]:[</div>]\n");
					}
					else
					{
						sbRetour.AppendFormat("RequestType:[u].[MAppointmentCategory]:[<div class='{0}'> <div class='appt-category'>]\n", sRowClass);
						sbRetour.AppendFormat("RequestType:[u].[MAppointmentCategory]:[</div>]\n");
					}

					string sValue = r["MCAMPAIGNNAME"].ToString();

					if (String.IsNullOrEmpty(sValue))
					{
						sValue = "&nbsp;";
					}

					sbRetour.AppendFormat("RequestType:[u].[MCAMPAIGNNAME]:[<div class='appt-campaign'>{0}</div>]\n", sValue);

					DateTime dtT = (DateTime)r["MDateCreated"];
					sbRetour.AppendFormat("RequestType:[u].[MDateCreated]:[<div class='appt-beginhour'>{0}</div>]\n", dtT.ToShortTimeString());

					dtT = (DateTime)r["MSTOPDATE"];
					sbRetour.AppendFormat("RequestType:[u].[MSTOPDATE]:[<div class='appt-stophour'>{0}</div>]\n", dtT.ToString());

					sValue = r["MINTERACTIONID"].ToString();

					if (String.IsNullOrEmpty(sValue))
					{
						sValue = "&nbsp;";
					}

					// The class here is "appt-interaction", whereas Load_Appointments uses
					// "appt-interactionid", and no actioner column is written.
					sbRetour.AppendFormat("RequestType:[u].[MINTERACTIONID]:[<div class='appt-interaction'>{0}</div>]\n", sValue);
					sbRetour.AppendFormat("RequestType:[u].[MPERSONID]:[<div class='appt-personid'>{0}</div>]\n", r["MPERSONID"].ToString());

					sbRetour.AppendLine("RequestType:[u].[EndDiv]:[</div>]");

					iRow++;
				} // End of the  main while

				sbRetour.Append("//--------------------------------------------------------------------------------------------");
				sbRetour.Append("//----End of Parent Array");
				return sbRetour.ToString();
			}
			catch (Exception ex)
			{
				// On failure the text built so far is discarded; the caller receives only the
				// FailureText message with the exception text.
				Monitoring.Log("LoadAppointment Error: " + ex);

				return FailureText("Nothing to Load", compareString, ex.ToString());
			}
			finally
			{
				try
				{
					cnn.Close();
				}
				catch
				{
				}
			}
		}

		#endregion
	}

	#endregion
}
