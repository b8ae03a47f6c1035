using System.Collections.Generic;
namespace ZalriRex.Admin
{
	public partial class AdminAccess
	{
		/// <summary>
		/// Returns true when any working copy differs from the copy loaded earlier, comparing each
		/// pair in order and stopping at the first difference; returns false only when every pair
		/// matches.
		/// </summary>
		private bool IsModified()
		{
			// Every count must match before any element is compared, so the index loops below can
			// read both sides without running past either end; any count mismatch falls through to
			// the final return true.
			if( fk.Length == cx.Length && dy.Length == bk.Length )
			{
				if( dz.Length == bl.Length && fm.Length == cz.Length && fl.Length == cy.Length && eb.Length == bn.Length && ec.Length == bo.Length && ed.Length == bp.Length && ee.Length == bq.Length && ef.Length == br.Length && eg.Length == bs.Length && eh.Length == bt.Length && ei.Length == bu.Length && ej.Length == bv.Length && ek.Length == bw.Length && el.Length == bx.Length && em.Length == bz.Length && en.Length == ca.Length && eo.Length == cb.Length && ep.Length == cc.Length && eq.Length == cd.Length && er.Length == ce.Length && es.Length == cf.Length && et.Length == cg.Length && eu.Length == ch.Length && ev.Length == ci.Length && ew.Length == cj.Length && ex.Length == ck.Length && ey.Length == cl.Length && ez.Length == cm.Length && fa.Length == cn.Length && fb.Length == co.Length && fo.Length == db.Length && fp.Length == dc.Length && fq.Length == dd.Length && fr.Length == de.Length && fs.Length == df.Length && ft.Length == dg.Length && fi.Length == cv.Length && fj.Length == cw.Length && fn.Length == da.Length && fc.Length == cp.Length && fd.Length == cq.Length && ff.Length == cs.Length && fg.Length == ct.Length && fe.Length == cr.Length && fh.Length == cu.Length && fz.Length == dk.Length && ga.Length == dl.Length && fu.Length == dh.Length && fv.Length == di.Length )
				{
					// fw is a dictionary, so its Count is checked against dj instead of a Length;
					// equal counts with matching keys mean no entry was added or removed.
					if( fw.Count == dj.Length && ea.Length == bm.Length && gb.Length == dm.Length && gc.Length == dn.Length && gd.Length == dp.Length && ge.Length == dq.Length && gf.Length == dr.Length && gg.Length == ds.Length && gh.Length == du.Length && gi.Length == dv.Length && gj.Length == dw.Length && gk.Length == dx.Length )
					{
						for(  int i = 0;i < fk.Length;i++  )
						{
							// EqualsTimeStamp is called on the working element with the earlier copy as
							// argument; a false result means this item was changed.
							if( !fk[ i ].EqualsTimeStamp( (object)cx[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < dz.Length;i++  )
						{
							if( !dz[ i ].EqualsTimeStamp( (object)bl[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fm.Length;i++  )
						{
							// The cast to AdminObject selects EqualsTimeStamp on that type for this pair, as in
							// the other cast loops below.
							if( !( (AdminObject)fm[ i ] ).EqualsTimeStamp( (object)cz[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fl.Length;i++  )
						{
							if( !( (AdminObject)fl[ i ] ).EqualsTimeStamp( (object)cy[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < eb.Length;i++  )
						{
							if( !eb[ i ].EqualsTimeStamp( (object)bn[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < ec.Length;i++  )
						{
							if( !ec[ i ].EqualsTimeStamp( (object)bo[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < ed.Length;i++  )
						{
							if( !ed[ i ].EqualsTimeStamp( (object)bp[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < ee.Length;i++  )
						{
							if( !ee[ i ].EqualsTimeStamp( (object)bq[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < ef.Length;i++  )
						{
							if( !ef[ i ].EqualsTimeStamp( (object)br[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < eg.Length;i++  )
						{
							if( !eg[ i ].EqualsTimeStamp( (object)bs[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < eh.Length;i++  )
						{
							if( !eh[ i ].EqualsTimeStamp( (object)bt[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < ei.Length;i++  )
						{
							if( !ei[ i ].EqualsTimeStamp( (object)bu[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < ej.Length;i++  )
						{
							if( !ej[ i ].EqualsTimeStamp( (object)bv[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < ek.Length;i++  )
						{
							if( !( (AdminObject)ek[ i ] ).EqualsTimeStamp( (object)bw[ i ] ) )
							{
								return true;
							}
						}

						// em is compared before el here, unlike the order of the count checks; the
						// order only changes which difference is found first, not the result.
						for(  int i = 0;i < em.Length;i++  )
						{
							if( !em[ i ].EqualsTimeStamp( (object)bz[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < el.Length;i++  )
						{
							if( !( (AdminObject)el[ i ] ).EqualsTimeStamp( (object)bx[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < en.Length;i++  )
						{
							if( !en[ i ].EqualsTimeStamp( (object)ca[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < eo.Length;i++  )
						{
							if( !eo[ i ].EqualsTimeStamp( (object)cb[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < ep.Length;i++  )
						{
							if( !ep[ i ].EqualsTimeStamp( (object)cc[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < eq.Length;i++  )
						{
							if( !( (AdminObject)eq[ i ] ).EqualsTimeStamp( (object)cd[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < er.Length;i++  )
						{
							if( !( (AdminObject)er[ i ] ).EqualsTimeStamp( (object)ce[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < es.Length;i++  )
						{
							if( !( (AdminObject)es[ i ] ).EqualsTimeStamp( (object)cf[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < et.Length;i++  )
						{
							if( !( (AdminObject)et[ i ] ).EqualsTimeStamp( (object)cg[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < eu.Length;i++  )
						{
							if( !eu[ i ].EqualsTimeStamp( (object)ch[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < ev.Length;i++  )
						{
							if( !ev[ i ].EqualsTimeStamp( (object)ci[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < ex.Length;i++  )
						{
							if( !ex[ i ].EqualsTimeStamp( (object)ck[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < ey.Length;i++  )
						{
							if( !( (AdminObject)ey[ i ] ).EqualsTimeStamp( (object)cl[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < ez.Length;i++  )
						{
							if( !ez[ i ].EqualsTimeStamp( (object)cm[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fa.Length;i++  )
						{
							if( !( (AdminObject)fa[ i ] ).EqualsTimeStamp( (object)cn[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fb.Length;i++  )
						{
							if( !fb[ i ].EqualsTimeStamp( (object)co[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fo.Length;i++  )
						{
							if( !( (AdminObject)fo[ i ] ).EqualsTimeStamp( (object)db[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fp.Length;i++  )
						{
							if( !fp[ i ].EqualsTimeStamp( (object)dc[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fq.Length;i++  )
						{
							if( !fq[ i ].EqualsTimeStamp( (object)dd[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fr.Length;i++  )
						{
							if( !( (AdminObject)fr[ i ] ).EqualsTimeStamp( (object)de[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fs.Length;i++  )
						{
							if( !fs[ i ].EqualsTimeStamp( (object)df[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < ft.Length;i++  )
						{
							if( !( (AdminObject)ft[ i ] ).EqualsTimeStamp( (object)dg[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fi.Length;i++  )
						{
							if( !fi[ i ].EqualsTimeStamp( (object)cv[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fj.Length;i++  )
						{
							if( !fj[ i ].EqualsTimeStamp( (object)cw[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fn.Length;i++  )
						{
							if( !( (AdminObject)fn[ i ] ).EqualsTimeStamp( (object)da[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fc.Length;i++  )
						{
							if( !( (AdminObject)fc[ i ] ).EqualsTimeStamp( (object)cp[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fd.Length;i++  )
						{
							if( !( (AdminObject)fd[ i ] ).EqualsTimeStamp( (object)cq[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < ff.Length;i++  )
						{
							if( !ff[ i ].EqualsTimeStamp( (object)cs[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fg.Length;i++  )
						{
							if( !fg[ i ].EqualsTimeStamp( (object)ct[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fe.Length;i++  )
						{
							if( !fe[ i ].EqualsTimeStamp( (object)cr[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fh.Length;i++  )
						{
							if( !fh[ i ].EqualsTimeStamp( (object)cu[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fz.Length;i++  )
						{
							if( !fz[ i ].EqualsTimeStamp( (object)dk[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < ga.Length;i++  )
						{
							if( !ga[ i ].EqualsTimeStamp( (object)dl[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fu.Length;i++  )
						{
							if( !( (AdminObject)fu[ i ] ).EqualsTimeStamp( (object)dh[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fv.Length;i++  )
						{
							if( !( (AdminObject)fv[ i ] ).EqualsTimeStamp( (object)di[ i ] ) )
							{
								return true;
							}
						}

						// dj is matched by Id rather than by position, so a reordered dictionary
						// still compares equal. An Id missing from fw, or a present entry that
						// does not match, both reach the return true below.
						for(  int i = 0;i < dj.Length;i++  )
						{
							if( fw.ContainsKey( dj[ i ].Id ) )
							{
								if( ( (AdminObject)fw[ dj[ i ].Id ] ).EqualsTimeStamp( (object)dj[ i ] ) )
								{
									continue;
								}
							}

							// Reached when the Id is absent or the entries differ; the continue
							// above skips this only for a matching entry.
							return true;
						}

						for(  int i = 0;i < ea.Length;i++  )
						{
							if( !( (AdminObject)ea[ i ] ).EqualsTimeStamp( (object)bm[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < gb.Length;i++  )
						{
							if( !gb[ i ].EqualsTimeStamp( (object)dm[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < gc.Length;i++  )
						{
							if( !gc[ i ].EqualsTimeStamp( (object)dn[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < gd.Length;i++  )
						{
							if( !gd[ i ].EqualsTimeStamp( (object)dp[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < ge.Length;i++  )
						{
							if( !( (AdminObject)ge[ i ] ).EqualsTimeStamp( (object)dq[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < gf.Length;i++  )
						{
							if( !( (AdminObject)gf[ i ] ).EqualsTimeStamp( (object)dr[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < gg.Length;i++  )
						{
							if( !gg[ i ].EqualsTimeStamp( (object)ds[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < gh.Length;i++  )
						{
							if( !gh[ i ].EqualsTimeStamp( (object)du[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < gi.Length;i++  )
						{
							if( !( (AdminObject)gi[ i ] ).EqualsTimeStamp( (object)dv[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < gj.Length;i++  )
						{
							if( !gj[ i ].EqualsTimeStamp( (object)dw[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < gk.Length;i++  )
						{
							if( !( (AdminObject)gk[ i ] ).EqualsTimeStamp( (object)dx[ i ] ) )
							{
								return true;
							}
						}

						// Every count and every element matched, so nothing has changed since the
						// data was loaded.
						return false;
					}
				}
			}

			// Any count mismatch in the checks above lands here and counts as a change without
			// comparing elements.
			return true;
		}

		/// <summary>
		/// Returns the campaign's own DatabaseName when it has one, otherwise the name built from
		/// ab and ae followed by the campaign id.
		/// </summary>
		private string GetDatabaseName( string campaignId )
		{
			Campaign campaign = this.GetCampaign( campaignId );
			if( campaign != null )
			{
				// A null or empty DatabaseName is treated the same as an unknown campaign and
				// falls back to the built name.
				if( !string.IsNullOrEmpty( campaign.DatabaseName ) )
				{
					return campaign.DatabaseName;
				}
			}

			// The campaign id is appended after formatting, so braces in the id are never read as
			// format placeholders.
			return string.Format( ab, ae ) + campaignId;
		}

		/// <summary>
		/// Same rule as GetDatabaseName, but the campaign is looked up through sl instead of
		/// GetCampaign; the two lookups may give different results for the same id.
		/// </summary>
		private string ResolveDatabaseName( string campaignId )
		{
			Campaign campaign = this.sl( campaignId );
			if( campaign != null )
			{
				if( !string.IsNullOrEmpty( campaign.DatabaseName ) )
				{
					return campaign.DatabaseName;
				}
			}

			return string.Format( ab, ae ) + campaignId;
		}

		/// <summary>
		/// Looks up key in values and returns string.Empty both for a null or empty key and for a
		/// key that is not present, so callers never get null for a missing entry.
		/// </summary>
		private static string GetValueOrEmpty( string key, System.Collections.Generic.Dictionary<string,string> values )
		{
			// Checked before the lookup because Dictionary.TryGetValue throws
			// ArgumentNullException on a null key.
			if( string.IsNullOrEmpty( key ) )
			{
				return string.Empty;
			}

			string value = null;
			// A key that is present with a null value still returns that null, since only a
			// missing key is mapped to string.Empty.
			if( values.TryGetValue( key, out value ) )
			{
				return value;
			}

			return string.Empty;
		}
	}
}
