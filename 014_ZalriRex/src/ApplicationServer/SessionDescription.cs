/*
 * Parses, edits and re-serializes Session Description Protocol text held as CRLF-separated
 * "x=value" lines. The string constructor reads the lines in a fixed order: v, o and s, then the
 * session-level i/u/e/p/c/b lines, t with its r lines, z/k/a, and finally the m blocks. It clears
 * the malformed flag only when every line has been consumed. The parsed pieces live in nested
 * Origin, ConnectionData, TimeDescription, MediaDescription and Attribute objects, mostly as raw
 * strings. The direction and RTP symmetry properties read and rewrite single attribute lines, and
 * the media-level "recursive" getters fall back to the owning session through a back reference.
 * ToString writes everything back in the order the parser accepts, while the copy constructor and
 * Update rebuild every list so that edits to one instance do not reach the other.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace ZalriRex.ApplicationServer
{
	public class SessionDescription
	{
    /// <summary>
    /// Content type for the text that ToString and ToBytes produce.
    /// </summary>
    public static String MimeType = "application/sdp";

		/// <summary>
		/// True until the string constructor reaches its last step. Any early return while parsing,
		/// any leftover lines, and any instance built by the constructors that start from another
		/// SessionDescription keep the true value set by the parameterless constructor.
		/// </summary>
		public Boolean IsMalformed
		{
			get { return m_Malformed; }
		}

		public Int32 ProtocolVersion
		{
			get { return m_ProtocolVersion; }
			set { m_ProtocolVersion = value; }
		}
		/// <summary>
		/// Null when parsing stopped before or at the o= line, or when the copy constructor was
		/// given null.
		/// </summary>
		public Origin OwnerAndSessionId
		{
			get { return m_OwnerAndSessionId; }
		}
		public String SessionName
		{
			get { return m_SessionName; }
			set { m_SessionName = value; }
		}

    public SessionDirection SessionLevelDirection
    {
      get
      {
        // Reports the first session attribute whose whole value is one of the four direction
        // keywords. A raw value can equal only one keyword, so at most one of the inner tests
        // matches. When no attribute is a direction, the result is unknown.
        for (Int32 i = 0; i < m_SessionAttributes.Count; i++)
        {
          if (m_SessionAttributes[i].IsDirection)
          {
            if (m_SessionAttributes[i].IsDirectionInactive)
              return (SessionDirection.inactive);
            if (m_SessionAttributes[i].IsDirectionReceiveOnly)
              return (SessionDirection.recvonly);
            if (m_SessionAttributes[i].IsDirectionSendOnly)
              return (SessionDirection.sendonly);
            if (m_SessionAttributes[i].IsDirectionSendReceive)
              return (SessionDirection.sendrecv);
          }
        }
        return (SessionDirection.unknown);
      }
      set
      {
        // Each keyword case overwrites the raw value of the first existing direction attribute, so
        // a description that had one direction line still has one. When there is none, a new
        // attribute is appended after the other session attributes.
        switch (value)
        {
          case SessionDirection.inactive:
            for (Int32 i = 0; i < m_SessionAttributes.Count; i++)
            {
              if (m_SessionAttributes[i].IsDirection)
              {
                m_SessionAttributes[i].IsDirectionInactive = true;
                return;
              }
            }
            // The new attribute starts with an empty raw value, and the flag setter then replaces
            // it with the keyword. The setter writes only when it is given true.
            Attribute attribute1 = new Attribute(String.Empty);
            attribute1.IsDirectionInactive = true;
            m_SessionAttributes.Add(attribute1);
            return;
          case SessionDirection.recvonly:
            for (Int32 i = 0; i < m_SessionAttributes.Count; i++)
            {
              if (m_SessionAttributes[i].IsDirection)
              {
                m_SessionAttributes[i].IsDirectionReceiveOnly = true;
                return;
              }
            }
            Attribute attribute2 = new Attribute(String.Empty);
            attribute2.IsDirectionReceiveOnly = true;
            m_SessionAttributes.Add(attribute2);
            return;
          case SessionDirection.sendonly:
            for (Int32 i = 0; i < m_SessionAttributes.Count; i++)
            {
              if (m_SessionAttributes[i].IsDirection)
              {
                m_SessionAttributes[i].IsDirectionSendOnly = true;
                return;
              }
            }
            Attribute attribute3 = new Attribute(String.Empty);
            attribute3.IsDirectionSendOnly = true;
            m_SessionAttributes.Add(attribute3);
            return;
          case SessionDirection.sendrecv:
            for (Int32 i = 0; i < m_SessionAttributes.Count; i++)
            {
              if (m_SessionAttributes[i].IsDirection)
              {
                m_SessionAttributes[i].IsDirectionSendReceive = true;
                return;
              }
            }
            Attribute attribute4 = new Attribute(String.Empty);
            attribute4.IsDirectionSendReceive = true;
            m_SessionAttributes.Add(attribute4);
            return;
          // Only the first direction attribute is removed. With session attributes "sendonly" and
          // then "recvonly", setting unknown removes "sendonly", and the getter then reports
          // recvonly.
          case SessionDirection.unknown:
            for (Int32 i = 0; i < m_SessionAttributes.Count; i++)
            {
              if (m_SessionAttributes[i].IsDirection)
              {
                m_SessionAttributes.RemoveAt(i);
                return;
              }
            }
            return;
        }
      }
    }
    public SessionDirection VoiceDirection
    {
      get
      {
        // Picks the first media block whose media field equals "audio" exactly. The comparison is
        // case-sensitive, so "Audio" is not matched.
        for (Int32 i = 0; i < m_MediaDescriptions.Count; i++)
        {
          if (m_MediaDescriptions[i].NameAndTransportAddress.Media.Equals("audio"))
          {
            // DirectionRecursive falls back to the session level when the audio block has no
            // direction line of its own. The result is unknown only when neither level has one.
            return (m_MediaDescriptions[i].DirectionRecursive);
          }
        }
        return (SessionDirection.unknown);
      }
      set
      {
        for (Int32 i = 0; i < m_MediaDescriptions.Count; i++)
        {
          if (m_MediaDescriptions[i].NameAndTransportAddress.Media.Equals("audio"))
          {
            m_MediaDescriptions[i].Direction = value;
            return;
          }
        }
        // With no audio block, the value goes to the session level. From there it also governs
        // every media block that lacks its own direction line.
        this.SessionLevelDirection = value;
      }
    }
    public RtpSymmetryDirection SessionLevelRtpSymmetry
    {
      get
      {
        // Same scan as SessionLevelDirection, but over the values "direction:active",
        // "direction:passive" and "direction:both". These never equal a plain direction keyword,
        // so both kinds of attribute can sit in one list without either setter overwriting the
        // other.
        for (Int32 i = 0; i < m_SessionAttributes.Count; i++)
        {
          if (m_SessionAttributes[i].IsRtpSymmetry)
          {
            if (m_SessionAttributes[i].IsRtpActive)
              return (RtpSymmetryDirection.active);
            if (m_SessionAttributes[i].IsRtpPassive)
              return (RtpSymmetryDirection.passive);
            if (m_SessionAttributes[i].IsRtpBoth)
              return (RtpSymmetryDirection.both);
          }
        }
        return (RtpSymmetryDirection.unknown);
      }
      set
      {
        // Mirrors the SessionLevelDirection setter: unknown removes the first symmetry attribute,
        // and any other value rewrites the first one or appends a new one.
        switch (value)
        {
          case RtpSymmetryDirection.unknown:
            for (Int32 i = 0; i < m_SessionAttributes.Count; i++)
            {
              if (m_SessionAttributes[i].IsRtpSymmetry)
              {
                m_SessionAttributes.RemoveAt(i);
                return;
              }
            }
            return;
          case RtpSymmetryDirection.active:
            for (Int32 i = 0; i < m_SessionAttributes.Count; i++)
            {
              if (m_SessionAttributes[i].IsRtpSymmetry)
              {
                m_SessionAttributes[i].IsRtpActive = true;
                return;
              }
            }
            Attribute attribute1 = new Attribute(String.Empty);
            attribute1.IsRtpActive = true;
            m_SessionAttributes.Add(attribute1);
            return;
          case RtpSymmetryDirection.passive:
            for (Int32 i = 0; i < m_SessionAttributes.Count; i++)
            {
              if (m_SessionAttributes[i].IsRtpSymmetry)
              {
                m_SessionAttributes[i].IsRtpPassive = true;
                return;
              }
            }
            Attribute attribute2 = new Attribute(String.Empty);
            attribute2.IsRtpPassive = true;
            m_SessionAttributes.Add(attribute2);
            return;
          case RtpSymmetryDirection.both:
            for (Int32 i = 0; i < m_SessionAttributes.Count; i++)
            {
              if (m_SessionAttributes[i].IsRtpSymmetry)
              {
                m_SessionAttributes[i].IsRtpBoth = true;
                return;
              }
            }
            Attribute attribute3 = new Attribute(String.Empty);
            attribute3.IsRtpBoth = true;
            m_SessionAttributes.Add(attribute3);
            return;
        }
      }
    }
		public String ConnectionAddress
		{
			set
			{
				// Writes one address into every session-level c= entry and into every c= entry of
				// every media block. Network type and address type are left unchanged, so an IPv6
				// address written over an "IP4" entry still serializes as "IP4".
				for (Int32 i = 0; i < m_ConnectionInformations.Count; i++)
				{
					m_ConnectionInformations[i].ConnectionAddress = value;
				}
				for (Int32 i = 0; i < m_MediaDescriptions.Count; i++)
				{
					// ToArray copies the list but not the ConnectionData objects in it. Assigning
					// through the array element therefore changes the entry the media block
					// stores.
					for (Int32 j = 0; j < m_MediaDescriptions[i].ConnectionInformation.Length; j++)
					{
						m_MediaDescriptions[i].ConnectionInformation[j].ConnectionAddress = value;
					}
				}
			}
		}
		/// <summary>
		/// The returned array is a fresh snapshot: adding or replacing elements in it does not
		/// change the description. The ConnectionData elements are still the live objects, however.
		/// </summary>
		public ConnectionData[] ConnectionInformation
		{
			get { return m_ConnectionInformations.ToArray(); }
		}
    public MediaDescription[] MediaDescriptions
		{
			get { return m_MediaDescriptions.ToArray(); }
		}

    /// <summary>
    /// Splits "x=rest" into its one-character key and the text after '='. Any other shape yields
    /// '\0' with an empty suffix, and no parsing loop accepts that key. For example, "s=Call" gives
    /// 's' and "Call". A lone "s" makes str[1] throw, which is caught and leaves '\0'. "ab=c" also
    /// gives '\0', because its second character is 'b'.
    /// </summary>
    private static void SplitLine(String str, out Char prefix, out String suffix)
    {
      prefix = '\0';
      suffix = String.Empty;

      if (String.IsNullOrEmpty(str))
        return;

      try
      {
        if (!str[1].Equals('='))
          return;

        prefix = str[0];
        suffix = str.Substring(2);
      }
      catch { }
    }

		private SessionDescription()
		{
			// Every list is allocated up front, so the parser, the copy code and Update can add
			// entries without null checks.
			m_SessionInformations = new List<String>();
			m_UriOfDescriptions = new List<String>();
			m_EmailAddresses = new List<String>();
			m_PhoneNumbers = new List<String>();
			m_ConnectionInformations = new List<ConnectionData>();
			m_BandwithInformations = new List<String>();
			m_TimeDescriptions = new List<TimeDescription>();
			m_TimeZoneAdjustments = new List<String>();
			m_EncryptionKeys = new List<String>();
			m_SessionAttributes = new List<Attribute>();
			m_MediaDescriptions = new List<MediaDescription>();

			// Starting as malformed means that every early return from the parsing constructor
			// leaves IsMalformed true without further code.
			m_Malformed = true;
		}
		private SessionDescription(SessionDescription initial)
			: this()
		{
			// With a null initial, the lists stay empty and the origin stays null.
			if (initial != null)
			{
				m_ProtocolVersion = initial.m_ProtocolVersion;
				// Strings are shared because they are immutable. Origin, ConnectionData,
				// TimeDescription, Attribute and MediaDescription entries are created anew so that
				// the copy can be edited on its own.
				m_OwnerAndSessionId = new Origin(initial.m_OwnerAndSessionId);
				m_SessionName = initial.m_SessionName;
				for (Int32 i = 0; i < initial.m_SessionInformations.Count; i++)
				{
					m_SessionInformations.Add(initial.m_SessionInformations[i]);
				}
				for (Int32 i = 0; i < initial.m_UriOfDescriptions.Count; i++)
				{
					m_UriOfDescriptions.Add(initial.m_UriOfDescriptions[i]);
				}
				for (Int32 i = 0; i < initial.m_EmailAddresses.Count; i++)
				{
					m_EmailAddresses.Add(initial.m_EmailAddresses[i]);
				}
				for (Int32 i = 0; i < initial.m_PhoneNumbers.Count; i++)
				{
					m_PhoneNumbers.Add(initial.m_PhoneNumbers[i]);
				}
				for (Int32 i = 0; i < initial.m_ConnectionInformations.Count; i++)
				{
					m_ConnectionInformations.Add(new ConnectionData(initial.m_ConnectionInformations[i]));
				}
				for (Int32 i = 0; i < initial.m_BandwithInformations.Count; i++)
				{
					m_BandwithInformations.Add(initial.m_BandwithInformations[i]);
				}
				for (Int32 i = 0; i < initial.m_TimeDescriptions.Count; i++)
				{
					m_TimeDescriptions.Add(new TimeDescription(initial.m_TimeDescriptions[i]));
				}
				for (Int32 i = 0; i < initial.m_TimeZoneAdjustments.Count; i++)
				{
					m_TimeZoneAdjustments.Add(initial.m_TimeZoneAdjustments[i]);
				}
				for (Int32 i = 0; i < initial.m_EncryptionKeys.Count; i++)
				{
					m_EncryptionKeys.Add(initial.m_EncryptionKeys[i]);
				}
				for (Int32 i = 0; i < initial.m_SessionAttributes.Count; i++)
				{
					m_SessionAttributes.Add(new Attribute(initial.m_SessionAttributes[i]));
				}
				for (Int32 i = 0; i < initial.m_MediaDescriptions.Count; i++)
				{
          // The copied media blocks are owned by the new instance, so their recursive getters fall
          // back to this copy's session attributes rather than to those of the source.
          m_MediaDescriptions.Add(new MediaDescription(this, initial.m_MediaDescriptions[i]));
				}
			}
		}
    public SessionDescription(String rawData)
      : this()
		{
      Int32 i = 0;
			// Only CRLF separates lines. LF-only text stays in a single element and fails the
			// three-line minimum.
			String[] a = rawData.Split(new String[] { "\r\n" }, StringSplitOptions.None);

			// Minimum parsing requirement
			if (a.Length < 3)
				return;

			Char prefix;
			String suffix;

			// The first three lines must be v, o and s, in that order. Any other key at those
			// positions returns with IsMalformed still true.
			SplitLine(a[0], out prefix, out suffix);
			if (prefix.Equals('v'))
			{
				m_ProtocolVersion = Int32.Parse(suffix);
			}
			else
				return;
			SplitLine(a[1], out prefix, out suffix);
			if (prefix.Equals('o'))
			{
				// An o= line without exactly six space-separated fields, or with a non-numeric id
				// or version, gives null and ends the parse.
				m_OwnerAndSessionId = Origin.CreateInstance(suffix);
				if (m_OwnerAndSessionId == null)
					return;
			}
			else
				return;
			SplitLine(a[2], out prefix, out suffix);
			if (prefix.Equals('s'))
			{
				m_SessionName = suffix;
			}
			else
				return;

			// From here on, i is the index of the next unread line. After each loop, prefix and
			// suffix already hold a[i] split, so the next loop tests them without reading the line
			// again.
			i = 3;

			// With exactly three lines, i equals a.Length, so this is skipped and prefix keeps
			// 's'. No later loop accepts 's', and the final check passes because i is not below
			// a.Length.
			if (i < a.Length)
				SplitLine(a[i], out prefix, out suffix);

      // ofm holds the keys allowed next. Each accepted key narrows it to itself and the keys after
      // it, which enforces the order i, u, e, p, c, b while allowing repeats. For the lines i, e,
      // u: after e, ofm is "epcb", so u ends this loop. No later loop accepts u, and the trailing
      // check then marks the description malformed.
      String ofm = "iuepcb";
			for (; (i < a.Length) && (ofm.IndexOf(prefix) >= 0); )
			{
        if (prefix.Equals('i'))
				{
					ofm = "iuepcb";
					m_SessionInformations.Add(suffix);
				}
        else if (prefix.Equals('u'))
				{
          ofm = "uepcb";
					m_UriOfDescriptions.Add(suffix);
				}
        else if (prefix.Equals('e'))
				{
          ofm = "epcb";
					m_EmailAddresses.Add(suffix);
				}
        else if (prefix.Equals('p'))
				{
          ofm = "pcb";
					m_PhoneNumbers.Add(suffix);
				}
        else if (prefix.Equals('c'))
				{
          ofm = "cb";
          // A session-level c= line with fewer than three space-separated fields aborts the whole
          // parse, leaving IsMalformed true.
          ConnectionData connectionInfo = ConnectionData.CreateInstance(suffix);
					if (connectionInfo == null)
						return;
					m_ConnectionInformations.Add(connectionInfo);
				}
        else if (prefix.Equals('b'))
				{
          ofm = "b";
					m_BandwithInformations.Add(suffix);
				}

				i++;
				if (i >= a.Length)
					break;
				SplitLine(a[i], out prefix, out suffix);
			}

			// Each t= line starts a TimeDescription, and the r= lines directly after it are
			// attached to it as raw text. A t line followed by another t line starts the next
			// description.
			for (; (i < a.Length) && prefix.Equals('t'); )
			{
				TimeDescription timeDescription = TimeDescription.CreateInstance(suffix);

        i++;
        if (i >= a.Length)
          break;
				// The line after t is split before the r loop. A following t, z, k, a or m line
				// therefore reaches the next loop with its prefix already set.
				SplitLine(a[i], out prefix, out suffix);

				for (; prefix.Equals('r'); )
				{
					timeDescription.AddRepeat(suffix);

          i++;
					if (i >= a.Length)
						break;
					SplitLine(a[i], out prefix, out suffix);
				}
				m_TimeDescriptions.Add(timeDescription);
      }

      // The z, k, a section uses the same narrowing scheme. For example, an a line followed by a k
      // line ends the loop at k. No later loop accepts k, so the description is marked malformed.
      ofm = "zka";
			for (; (i < a.Length) && (ofm.IndexOf(prefix) >= 0); )
			{
				if (prefix.Equals('z'))
				{
					ofm = "zka";
					m_TimeZoneAdjustments.Add(suffix);
				}
        else if (prefix.Equals('k'))
				{
					ofm = "ka";
					m_EncryptionKeys.Add(suffix);
				}
        else if (prefix.Equals('a'))
				{
					ofm = "a";
					// The attribute keeps only the text after "a=". For example, "a=sendrecv" is
					// stored as "sendrecv", which the direction flags match.
					m_SessionAttributes.Add(new Attribute(suffix));
				}

				i++;
				if (i >= a.Length)
					break;
				SplitLine(a[i], out prefix, out suffix);
			}

			// Each m= line opens a media block, and that block's own i, c, b, k and a lines follow
			// in that order. A further m line leaves the inner loop and starts the next iteration
			// here. An m line with fewer than three fields stops the parse.
			for (; (i < a.Length) && prefix.Equals('m'); )
			{
        MediaDescription mediaDescription = MediaDescription.CreateInstance(this, suffix);

				if (mediaDescription == null)
					return;

				// Skip the m= which is already loaded
        ofm = "icbka";
				i++;
				if (i >= a.Length)
					break;
				SplitLine(a[i], out prefix, out suffix);

        for (; ((i < a.Length) && (ofm.IndexOf(prefix) >= 0)); )
				{
					if (prefix.Equals('i'))
					{
						ofm = "icbka";
						mediaDescription.AddTitle(suffix);
					}
					else if (prefix.Equals('c'))
					{
						ofm = "cbka";
						// The result of AddConnectionInformation is not checked here. A
						// media-level c= line with fewer than three fields is left out and parsing
						// continues, unlike a session-level one.
						mediaDescription.AddConnectionInformation(suffix);
					}
					else if (prefix.Equals('b'))
					{
						ofm = "bka";
						mediaDescription.AddBandwidthInformation(suffix);
					}
					else if (prefix.Equals('k'))
					{
						ofm = "ka";
						mediaDescription.AddEncryptionKey(suffix);
					}
					else if (prefix.Equals('a'))
					{
						ofm = "a";
						mediaDescription.AddMediaAttribute(suffix);
					}

					i++;
					if (i >= a.Length)
						break;
					SplitLine(a[i], out prefix, out suffix);
				}

				m_MediaDescriptions.Add(mediaDescription);
      }

			// Check whether there is any trailing data
			if ((i < a.Length) && !((i == a.Length - 1) && (a[i].Length == 0)))
			{
				m_Malformed = true;
				return;
			}

			m_Malformed = false;
		}
    /// <summary>
    /// Decodes the bytes as UTF-8. Null becomes the empty string, which splits into one element and
    /// so yields an empty, malformed description.
    /// </summary>
    public SessionDescription(Byte[] rawData)
      : this((rawData == null) ? String.Empty : Encoding.UTF8.GetString(rawData))
    {
    }
		/// <summary>
		/// Copies sdp, then rewrites its origin so that it names the given user and address under a
		/// new session id.
		/// </summary>
		public SessionDescription(SessionDescription sdp, String OriginUserName, IPAddress OriginIPAddress)
			: this(sdp)
		{
			// LastSessionId is shared by all instances and is advanced before use, so the first id
			// handed out is 1. Once it reaches 0x3FFFFFFFFFFFFFFF, the next call resets it to 0
			// and uses 0.
			if (LastSessionId < 0x3FFFFFFFFFFFFFFF)
				LastSessionId++;
			else
				LastSessionId = 0;

			if (OriginIPAddress.AddressFamily == AddressFamily.InterNetwork)
			{
				m_OwnerAndSessionId.UserName = OriginUserName;
				m_OwnerAndSessionId.SessionId = LastSessionId;
				// Every rewritten origin starts again at version 1, whatever version the source
				// carried.
				m_OwnerAndSessionId.Version = 1;
				m_OwnerAndSessionId.NetworkType = "IN";
				m_OwnerAndSessionId.AddressType = "IP4";
				// IPAddress.ToString gives dotted text for IPv4 and colon-separated text for IPv6,
				// matching the IP4 and IP6 address types set above.
				m_OwnerAndSessionId.Address = OriginIPAddress.ToString();
			}
			else if (OriginIPAddress.AddressFamily == AddressFamily.InterNetworkV6)
			{
				m_OwnerAndSessionId.UserName = OriginUserName;
				m_OwnerAndSessionId.SessionId = LastSessionId;
				m_OwnerAndSessionId.Version = 1;
				m_OwnerAndSessionId.NetworkType = "IN";
				m_OwnerAndSessionId.AddressType = "IP6";
				m_OwnerAndSessionId.Address = OriginIPAddress.ToString();
			}
			else
			{
				// For other address families, the copied origin fields stay as they were. The
				// session id counter has still been advanced.
				SipURI.Monitoring.Log(
					"Could not interpret OriginAddress while generating SDP!",
					"SDP",
					Diagnostics.MonitoringLevel.error
				);
			}
		}

		/// <summary>
		/// Holds the text after "a=" without parsing it, and ToString returns it unchanged.
		/// Serialization therefore writes back exactly what was read, unless a flag setter replaced
		/// the value. The flags compare the whole value, so "sendrecv" matches while "rtpmap:0
		/// PCMU/8000" matches none.
		/// </summary>
		public class Attribute
		{
			protected String m_RawValue;

			internal Attribute(String aLine)
			{
				m_RawValue = aLine;
			}
			internal Attribute(Attribute initial)
			{
				m_RawValue = initial.m_RawValue;
			}

			public override String ToString()
			{
				return m_RawValue;
			}

      public Boolean IsDirection
      {
        // True when the whole value equals any one of the four direction keywords.
        get { return (this.IsDirectionInactive || this.IsDirectionReceiveOnly || this.IsDirectionSendOnly || this.IsDirectionSendReceive); }
      }
      public Boolean IsDirectionSendReceive
      {
        get { return (m_RawValue.Equals("sendrecv")); }
        // The flag setters act only on true; assigning false leaves the value as it is. To drop a
        // direction, the attribute has to be removed, which is what the unknown cases of the
        // Direction setters do.
        set { if (value) m_RawValue = "sendrecv"; }
      }
      public Boolean IsDirectionInactive
      {
        get { return (m_RawValue.Equals("inactive")); }
        set { if (value) m_RawValue = "inactive"; }
      }
      public Boolean IsDirectionSendOnly
      {
        get { return (m_RawValue.Equals("sendonly")); }
        set { if (value) m_RawValue = "sendonly"; }
      }
      public Boolean IsDirectionReceiveOnly
      {
        get { return (m_RawValue.Equals("recvonly")); }
        set { if (value) m_RawValue = "recvonly"; }
      }
      public Boolean IsRtpSymmetry
      {
        // The symmetry values carry a "direction:" prefix, so they can never be mistaken for the
        // plain direction keywords above.
        get { return (this.IsRtpActive || this.IsRtpBoth || this.IsRtpPassive); }
      }
      public Boolean IsRtpActive
      {
        get { return (m_RawValue.Equals("direction:active")); }
        set { if (value) m_RawValue = "direction:active"; }
      }
      public Boolean IsRtpPassive
      {
        get { return (m_RawValue.Equals("direction:passive")); }
        set { if (value) m_RawValue = "direction:passive"; }
      }
      public Boolean IsRtpBoth
      {
        get { return (m_RawValue.Equals("direction:both")); }
        set { if (value) m_RawValue = "direction:both"; }
      }
		}
		/// <summary>
		/// The six o= fields. SessionId and Version are numeric, and the other fields are kept as
		/// text.
		/// </summary>
		public class Origin
		{
			private String m_UserName;
			private Int64 m_SessionId;
			private Int64 m_Version;
			private String m_NetworkType;
			private String m_AddressType;
			private String m_Address;

			internal Origin()
			{
			}
			internal Origin(Origin initial)
			{
				m_UserName = initial.m_UserName;
				m_SessionId = initial.m_SessionId;
				m_Version = initial.m_Version;
				m_NetworkType = initial.m_NetworkType;
				m_AddressType = initial.m_AddressType;
				m_Address = initial.m_Address;
			}

			internal static Origin CreateInstance(String oLine)
			{
				Origin origin = new Origin();
				try
				{
					// Splits on single spaces without dropping empty entries, so the line needs
					// exactly six fields. "user 1 1 IN IP4 host" works. A doubled space adds an
					// empty field, making seven, and the method returns null. A non-numeric or
					// out-of-range id or version makes Int64.Parse throw, which is caught and also
					// returns null.
					String[] a = oLine.Split(new Char[] { ' ' });
					if (a.Length != 6)
						return null;
					origin.m_UserName = a[0];
					origin.m_SessionId = Int64.Parse(a[1]);
					origin.m_Version = Int64.Parse(a[2]);
					origin.m_NetworkType = a[3];
					origin.m_AddressType = a[4];
					origin.m_Address = a[5];
				}
				catch
				{
					return null;
				}
				return origin;
			}

			public String UserName
			{
				get { return m_UserName; }
				set { m_UserName = value; }
			}
			public Int64 SessionId
			{
				get { return m_SessionId; }
				set { m_SessionId = value; }
			}
			public Int64 Version
			{
				get { return m_Version; }
				set { m_Version = value; }
			}
			public String NetworkType
			{
				get { return m_NetworkType; }
				set { m_NetworkType = value; }
			}
			public String AddressType
			{
				get { return m_AddressType; }
				set { m_AddressType = value; }
			}
			public String Address
			{
				get { return m_Address; }
				set { m_Address = value; }
			}

			public override String ToString()
			{
				// Writes the fields in the order they were parsed, separated by single spaces. The
				// numbers are written in their parsed form, so an id read as "007" comes back as
				// "7".
				return String.Format("{0} {1} {2} {3} {4} {5}", m_UserName, m_SessionId, m_Version, m_NetworkType, m_AddressType, m_Address);
			}
		}
		/// <summary>
		/// The m= line split into media, port, transport and format list. The port is kept as text.
		/// </summary>
		public class MediaAnnoucement
		{
			private String m_Media;
			private String m_Port;
			private String m_Transport;
			private String m_FmtList;

			internal MediaAnnoucement()
			{
			}
			internal MediaAnnoucement(MediaAnnoucement initial)
			{
				m_Media = initial.m_Media;
				m_Port = initial.m_Port;
				m_Transport = initial.m_Transport;
				m_FmtList = initial.m_FmtList;
			}

			internal static MediaAnnoucement CreateInstance(String mLine)
			{
				MediaAnnoucement mediaAnnoucement = new MediaAnnoucement();
				try
				{
					// Splits with empty entries removed, so runs of spaces are tolerated. At least
					// three fields are needed. "audio 49170 RTP/AVP 0 8" gives Media "audio", Port
					// "49170", Transport "RTP/AVP" and FmtList "0 8". With exactly three fields,
					// FmtList is empty.
					String[] a = mLine.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					if (a.Length < 3)
						return null;
					mediaAnnoucement.m_Media = a[0];
					mediaAnnoucement.m_Port = a[1];
					mediaAnnoucement.m_Transport = a[2];
					if (a.Length > 3)
					{
						mediaAnnoucement.m_FmtList = String.Join(" ", a, 3, a.Length - 3);
					}
					else
					{
						mediaAnnoucement.m_FmtList = String.Empty;
					}
				}
				catch
				{
					return null;
				}
				return mediaAnnoucement;
			}

			public String Media
			{
				get { return m_Media; }
			}

      public override String ToString()
      {
        // Always writes four space-separated fields, including the format list when that list is
        // empty.
        return String.Format("{0} {1} {2} {3}", m_Media, m_Port, m_Transport, m_FmtList);
      }
		}
		/// <summary>
		/// The c= fields: network type, address type and address.
		/// </summary>
		public class ConnectionData
		{
			private String m_NetworkType;
			private String m_AddressType;
			private String m_ConnectionAddress;

			internal ConnectionData()
			{
			}
			internal ConnectionData(ConnectionData initial)
			{
				m_NetworkType = initial.m_NetworkType;
				m_AddressType = initial.m_AddressType;
				m_ConnectionAddress = initial.m_ConnectionAddress;
			}

			public String ConnectionAddress
			{
				get { return m_ConnectionAddress; }
				set { m_ConnectionAddress = value; }
			}
			public String AddressType
			{
				get { return m_AddressType; }
				set { m_AddressType = value; }
			}
			public String NetworkType
			{
				get { return m_NetworkType; }
				set { m_NetworkType = value; }
			}

			internal static ConnectionData CreateInstance(String cLine)
			{
				ConnectionData connectionData = new ConnectionData();
				try
				{
					// Splits on single spaces and needs at least three elements. Anything after
					// the third is ignored and is not written back by ToString. "IN IP4 host"
					// gives IN, IP4 and host.
					String[] a = cLine.Split(new Char[] { ' ' });
					if (a.Length < 3)
						return null;
					connectionData.m_NetworkType = a[0];
					connectionData.m_AddressType = a[1];
					connectionData.m_ConnectionAddress = a[2];
				}
				catch
				{
					return null;
				}
				return connectionData;
			}

			public override String ToString()
			{
				return String.Format("{0} {1} {2}", m_NetworkType, m_AddressType, m_ConnectionAddress);
			}
		}
    /// <summary>
    /// One m= block with its own title, connection, bandwidth, key and attribute lines. m_Session
    /// points to the owning description so that the recursive getters can fall back to
    /// session-level attributes.
    /// </summary>
    public class MediaDescription
		{
      SessionDescription m_Session;

			MediaAnnoucement m_NameAndTransportAddress;
			List<String> m_Titles;
			List<ConnectionData> m_ConnectionInformations;
			List<String> m_BandwidthInformations;
			List<String> m_EncryptionKeys;
			List<Attribute> m_MediaAttributes;

			internal MediaDescription()
			{
				m_Titles = new List<String>();
				m_ConnectionInformations = new List<ConnectionData>();
				m_BandwidthInformations = new List<String>();
				m_EncryptionKeys = new List<String>();
				m_MediaAttributes = new List<Attribute>();
			}
      /// <summary>
      /// Rebuilds every list of the source block under the given owner, so later edits to either
      /// block do not reach the other.
      /// </summary>
      internal MediaDescription(SessionDescription session, MediaDescription initial)
        : this()
      {
        m_Session = session;
        m_NameAndTransportAddress = new MediaAnnoucement(initial.m_NameAndTransportAddress);
        for (Int32 i = 0; i < initial.m_Titles.Count; i++)
        {
          m_Titles.Add(initial.m_Titles[i]);
        }
        for (Int32 i = 0; i < initial.m_ConnectionInformations.Count; i++)
        {
          m_ConnectionInformations.Add(new ConnectionData(initial.m_ConnectionInformations[i]));
        }
        for (Int32 i = 0; i < initial.m_BandwidthInformations.Count; i++)
        {
          m_BandwidthInformations.Add(initial.m_BandwidthInformations[i]);
        }
        for (Int32 i = 0; i < initial.m_EncryptionKeys.Count; i++)
        {
          m_EncryptionKeys.Add(initial.m_EncryptionKeys[i]);
        }
        for (Int32 i = 0; i < initial.m_MediaAttributes.Count; i++)
        {
          m_MediaAttributes.Add(new Attribute(initial.m_MediaAttributes[i]));
        }
      }

      /// <summary>
      /// Returns null when MediaAnnoucement rejects the m line. Otherwise the other lists start
      /// empty and are filled by the Add methods while the parser reads the block.
      /// </summary>
      internal static MediaDescription CreateInstance(SessionDescription session, String mLine)
      {
        MediaDescription mediaDescription = new MediaDescription();
        mediaDescription.m_Session = session;
        mediaDescription.m_NameAndTransportAddress = MediaAnnoucement.CreateInstance(mLine);
        if (mediaDescription.m_NameAndTransportAddress == null)
          return null;
        return mediaDescription;
      }

			internal Boolean AddTitle(String iLine)
			{
				m_Titles.Add(iLine);
				return true;
			}
			/// <summary>
			/// The only Add method that can return false: it does so when the c= text has fewer
			/// than three fields, and then nothing is added.
			/// </summary>
			internal Boolean AddConnectionInformation(String cLine)
			{
				ConnectionData connectionInfo = ConnectionData.CreateInstance(cLine);
				if (connectionInfo == null)
					return false;
				m_ConnectionInformations.Add(connectionInfo);
				return true;
			}
			internal Boolean AddBandwidthInformation(String bLine)
			{
				m_BandwidthInformations.Add(bLine);
				return true;
			}
			internal Boolean AddEncryptionKey(String kLine)
			{
				m_EncryptionKeys.Add(kLine);
				return true;
			}
			internal Boolean AddMediaAttribute(String aLine)
			{
        m_MediaAttributes.Add(new Attribute(aLine));
				return true;
			}

      public SessionDescription.SessionDirection DirectionRecursive
      {
        get
        {
          // The block's own direction line wins; if there is none, the session-level direction
          // applies. With session "a=recvonly" and a block without a direction, the result is
          // recvonly; if the block has "a=inactive", the result is inactive.
          for (Int32 i = 0; i < m_MediaAttributes.Count; i++)
          {
            if (m_MediaAttributes[i].IsDirection)
            {
              if (m_MediaAttributes[i].IsDirectionInactive)
                return (SessionDescription.SessionDirection.inactive);
              if (m_MediaAttributes[i].IsDirectionReceiveOnly)
                return (SessionDescription.SessionDirection.recvonly);
              if (m_MediaAttributes[i].IsDirectionSendOnly)
                return (SessionDescription.SessionDirection.sendonly);
              if (m_MediaAttributes[i].IsDirectionSendReceive)
                return (SessionDescription.SessionDirection.sendrecv);
            }
          }
          return (m_Session.SessionLevelDirection);
        }
      }
      public SessionDescription.SessionDirection Direction
      {
        // Looks only at this block's attributes. Unknown here means the block has no direction
        // line of its own, even when the session level has one.
        get
        {
          for (Int32 i = 0; i < m_MediaAttributes.Count; i++)
          {
            if (m_MediaAttributes[i].IsDirection)
            {
              if (m_MediaAttributes[i].IsDirectionInactive)
                return (SessionDescription.SessionDirection.inactive);
              if (m_MediaAttributes[i].IsDirectionReceiveOnly)
                return (SessionDescription.SessionDirection.recvonly);
              if (m_MediaAttributes[i].IsDirectionSendOnly)
                return (SessionDescription.SessionDirection.sendonly);
              if (m_MediaAttributes[i].IsDirectionSendReceive)
                return (SessionDescription.SessionDirection.sendrecv);
            }
          }
          return (SessionDescription.SessionDirection.unknown);
        }
        set
        {
          // Same rules as the session-level setter, applied to this block's attributes: unknown
          // removes the first direction line, and any other value rewrites the first one or
          // appends a new one.
          switch (value)
          {
            case SessionDescription.SessionDirection.unknown:
              for (Int32 i = 0; i < m_MediaAttributes.Count; i++)
              {
                if (m_MediaAttributes[i].IsDirection)
                {
                  m_MediaAttributes.RemoveAt(i);
                  return;
                }
              }
              return;
            case SessionDescription.SessionDirection.sendrecv:
              for (Int32 i = 0; i < m_MediaAttributes.Count; i++)
              {
                if (m_MediaAttributes[i].IsDirection)
                {
                  m_MediaAttributes[i].IsDirectionSendReceive = true;
                  return;
                }
              }
              Attribute attribute1 = new Attribute(String.Empty);
              attribute1.IsDirectionSendReceive = true;
              m_MediaAttributes.Add(attribute1);
              return;
            case SessionDescription.SessionDirection.sendonly:
              for (Int32 i = 0; i < m_MediaAttributes.Count; i++)
              {
                if (m_MediaAttributes[i].IsDirection)
                {
                  m_MediaAttributes[i].IsDirectionSendOnly = true;
                  return;
                }
              }
              Attribute attribute2 = new Attribute(String.Empty);
              attribute2.IsDirectionSendOnly = true;
              m_MediaAttributes.Add(attribute2);
              return;
            case SessionDescription.SessionDirection.recvonly:
              for (Int32 i = 0; i < m_MediaAttributes.Count; i++)
              {
                if (m_MediaAttributes[i].IsDirection)
                {
                  m_MediaAttributes[i].IsDirectionReceiveOnly = true;
                  return;
                }
              }
              Attribute attribute3 = new Attribute(String.Empty);
              attribute3.IsDirectionReceiveOnly = true;
              m_MediaAttributes.Add(attribute3);
              return;
            case SessionDescription.SessionDirection.inactive:
              for (Int32 i = 0; i < m_MediaAttributes.Count; i++)
              {
                if (m_MediaAttributes[i].IsDirection)
                {
                  m_MediaAttributes[i].IsDirectionInactive = true;
                  return;
                }
              }
              Attribute attribute4 = new Attribute(String.Empty);
              attribute4.IsDirectionInactive = true;
              m_MediaAttributes.Add(attribute4);
              return;
          }
        }
      }
      public SessionDescription.RtpSymmetryDirection RtpSymetryRecursive
      {
        get
        {
          // The block's own symmetry line wins; if there is none, the owning session's symmetry
          // applies.
          for (Int32 i = 0; i < m_MediaAttributes.Count; i++)
          {
            if (m_MediaAttributes[i].IsRtpSymmetry)
            {
              if (m_MediaAttributes[i].IsRtpActive)
                return (SessionDescription.RtpSymmetryDirection.active);
              if (m_MediaAttributes[i].IsRtpPassive)
                return (SessionDescription.RtpSymmetryDirection.passive);
              if (m_MediaAttributes[i].IsRtpBoth)
                return (SessionDescription.RtpSymmetryDirection.both);
            }
          }
          return (m_Session.SessionLevelRtpSymmetry);
        }
      }
      public SessionDescription.RtpSymmetryDirection RtpSymmetry
      {
        get
        {
          // Block-level symmetry only. Its setter follows the same remove, rewrite or append rules
          // as the Direction setter.
          for (Int32 i = 0; i < m_MediaAttributes.Count; i++)
          {
            if (m_MediaAttributes[i].IsRtpSymmetry)
            {
              if (m_MediaAttributes[i].IsRtpActive)
                return (SessionDescription.RtpSymmetryDirection.active);
              if (m_MediaAttributes[i].IsRtpPassive)
                return (SessionDescription.RtpSymmetryDirection.passive);
              if (m_MediaAttributes[i].IsRtpBoth)
                return (SessionDescription.RtpSymmetryDirection.both);
            }
          }
          return (SessionDescription.RtpSymmetryDirection.unknown);
        }
        set
        {
          switch (value)
          {
            case SessionDescription.RtpSymmetryDirection.unknown:
              for (Int32 i = 0; i < m_MediaAttributes.Count; i++)
              {
                if (m_MediaAttributes[i].IsRtpSymmetry)
                {
                  m_MediaAttributes.RemoveAt(i);
                  return;
                }
              }
              return;
            case SessionDescription.RtpSymmetryDirection.active:
              for (Int32 i = 0; i < m_MediaAttributes.Count; i++)
              {
                if (m_MediaAttributes[i].IsRtpSymmetry)
                {
                  m_MediaAttributes[i].IsRtpActive = true;
                  return;
                }
              }
              Attribute attribute1 = new Attribute(String.Empty);
              attribute1.IsRtpActive = true;
              m_MediaAttributes.Add(attribute1);
              return;
            case SessionDescription.RtpSymmetryDirection.passive:
              for (Int32 i = 0; i < m_MediaAttributes.Count; i++)
              {
                if (m_MediaAttributes[i].IsRtpSymmetry)
                {
                  m_MediaAttributes[i].IsRtpPassive = true;
                  return;
                }
              }
              Attribute attribute2 = new Attribute(String.Empty);
              attribute2.IsRtpPassive = true;
              m_MediaAttributes.Add(attribute2);
              return;
            case SessionDescription.RtpSymmetryDirection.both:
              for (Int32 i = 0; i < m_MediaAttributes.Count; i++)
              {
                if (m_MediaAttributes[i].IsRtpSymmetry)
                {
                  m_MediaAttributes[i].IsRtpBoth = true;
                  return;
                }
              }
              Attribute attribute3 = new Attribute(String.Empty);
              attribute3.IsRtpBoth = true;
              m_MediaAttributes.Add(attribute3);
              return;
          }
        }
      }

      public ConnectionData[] ConnectionInformation
			{
				get { return m_ConnectionInformations.ToArray(); }
			}
			public MediaAnnoucement NameAndTransportAddress
			{
				get { return m_NameAndTransportAddress; }
			}

			/// <summary>
			/// Writes the m= line first and then the block's lines in the order i, c, b, k, a, each
			/// ending in CRLF. This matches the order the parser accepts, so the output reads back
			/// as the same block.
			/// </summary>
			public override String ToString()
			{
				StringBuilder builder = new StringBuilder(128);
				builder.AppendFormat("m={0}\r\n", m_NameAndTransportAddress);
				for (Int32 i = 0; i < m_Titles.Count; i++)
				{
					builder.AppendFormat("i={0}\r\n", m_Titles[i]);
				}
				for (Int32 i = 0; i < m_ConnectionInformations.Count; i++)
				{
					builder.AppendFormat("c={0}\r\n", m_ConnectionInformations[i]);
				}
				for (Int32 i = 0; i < m_BandwidthInformations.Count; i++)
				{
					builder.AppendFormat("b={0}\r\n", m_BandwidthInformations[i]);
				}
				for (Int32 i = 0; i < m_EncryptionKeys.Count; i++)
				{
					builder.AppendFormat("k={0}\r\n", m_EncryptionKeys[i]);
				}
				for (Int32 i = 0; i < m_MediaAttributes.Count; i++)
				{
					builder.AppendFormat("a={0}\r\n", m_MediaAttributes[i]);
				}
				return (builder.ToString());
			}

      public void SetBlackHole()
      {
        for (Int32 i = 0; i < m_ConnectionInformations.Count; i++)
        {
          m_ConnectionInformations[i].ConnectionAddress = "0.0.0.0";
        }
      }
    }
		/// <summary>
		/// A t= line kept as raw text, together with the r= lines that followed it.
		/// </summary>
		public class TimeDescription
		{
			private String m_SessionActive;
			private List<String> m_RepeatTimes;

			internal TimeDescription()
			{
				m_RepeatTimes = new List<String>();
			}
			internal TimeDescription(TimeDescription initial)
				: this()
			{
				m_SessionActive = initial.m_SessionActive;
				for (Int32 i = 0; i < initial.m_RepeatTimes.Count; i++)
				{
					m_RepeatTimes.Add(initial.m_RepeatTimes[i]);
				}
			}

			internal static TimeDescription CreateInstance(String tLine)
			{
				TimeDescription timeDescription = new TimeDescription();
				timeDescription.m_SessionActive = tLine;
				return (timeDescription);
			}
			internal void AddRepeat(String rLine)
			{
				m_RepeatTimes.Add(rLine);
			}

			public override String ToString()
			{
				StringBuilder builder = new StringBuilder(128);
				builder.AppendFormat("t={0}\r\n", m_SessionActive);
				for (Int32 i = 0; i < m_RepeatTimes.Count; i++)
				{
					builder.AppendFormat("r={0}\r\n", m_RepeatTimes[i]);
				}
				return (builder.ToString());
			}
		}

    /// <summary>
    /// Session-level parsed content. Each list keeps its lines in the order they were read.
    /// </summary>
    Int32 m_ProtocolVersion;
		Origin m_OwnerAndSessionId;
		String m_SessionName;
		List<String> m_SessionInformations;
		List<String> m_UriOfDescriptions;
		List<String> m_EmailAddresses;
		List<String> m_PhoneNumbers;
		List<ConnectionData> m_ConnectionInformations;
		List<String> m_BandwithInformations;
		List<TimeDescription> m_TimeDescriptions;
		List<String> m_TimeZoneAdjustments;
		List<String> m_EncryptionKeys;
		List<Attribute> m_SessionAttributes;
		List<MediaDescription> m_MediaDescriptions;

		Boolean m_Malformed;

		/// <summary>
		/// A static counter shared by every instance. Only the constructor that rewrites the origin
		/// reads and advances it.
		/// </summary>
		static Int64 LastSessionId;

    public byte[] ToBytes()
    {
      // UTF-8 encoding of ToString, the counterpart of the byte-array constructor.
      return (Encoding.UTF8.GetBytes(this.ToString()));
    }
		public override String ToString()
		{
			// Writes v, o and s first, then the remaining sections in the order the parser checks
			// them. Every line, including those from TimeDescription and MediaDescription, ends in
			// CRLF. The text therefore ends in CRLF, which the parser accepts as its one allowed
			// trailing empty element.
			StringBuilder builder = new StringBuilder(128);
			builder.AppendFormat("v={0}\r\n", m_ProtocolVersion);
			builder.AppendFormat("o={0}\r\n", m_OwnerAndSessionId);
			builder.AppendFormat("s={0}\r\n", m_SessionName);
			for (Int32 i = 0; i < m_SessionInformations.Count; i++)
			{
				builder.AppendFormat("i={0}\r\n", m_SessionInformations[i]);
			}
			for (Int32 i = 0; i < m_UriOfDescriptions.Count; i++)
			{
				builder.AppendFormat("u={0}\r\n", m_UriOfDescriptions[i]);
			}
			for (Int32 i = 0; i < m_EmailAddresses.Count; i++)
			{
				builder.AppendFormat("e={0}\r\n", m_EmailAddresses[i]);
			}
			for (Int32 i = 0; i < m_PhoneNumbers.Count; i++)
			{
				builder.AppendFormat("p={0}\r\n", m_PhoneNumbers[i]);
			}
			for (Int32 i = 0; i < m_ConnectionInformations.Count; i++)
			{
				builder.AppendFormat("c={0}\r\n", m_ConnectionInformations[i]);
			}
			for (Int32 i = 0; i < m_BandwithInformations.Count; i++)
			{
				builder.AppendFormat("b={0}\r\n", m_BandwithInformations[i]);
			}
			for (Int32 i = 0; i < m_TimeDescriptions.Count; i++)
			{
				builder.Append(m_TimeDescriptions[i]);
			}
			for (Int32 i = 0; i < m_TimeZoneAdjustments.Count; i++)
			{
				builder.AppendFormat("z={0}\r\n", m_TimeZoneAdjustments[i]);
			}
			for (Int32 i = 0; i < m_EncryptionKeys.Count; i++)
			{
				builder.AppendFormat("k={0}\r\n", m_EncryptionKeys[i]);
			}
			for (Int32 i = 0; i < m_SessionAttributes.Count; i++)
			{
				builder.AppendFormat("a={0}\r\n", m_SessionAttributes[i]);
			}
			for (Int32 i = 0; i < m_MediaDescriptions.Count; i++)
			{
				builder.Append(m_MediaDescriptions[i]);
			}
			return (builder.ToString());
		}

    /// <summary>
    /// Replaces this description's content with that of sdp, but keeps this origin's user name,
    /// session id and address and only raises its version by one. A version of 3 becomes 4,
    /// whatever version sdp's origin carries.
    /// </summary>
    public void Update(SessionDescription sdp)
    {
      m_ProtocolVersion = sdp.m_ProtocolVersion;
      m_OwnerAndSessionId.Version = m_OwnerAndSessionId.Version + 1;
      m_SessionName = sdp.m_SessionName;

      // All lists are emptied before refilling, so no entry of the previous content survives.
      m_SessionInformations.Clear();
      m_UriOfDescriptions.Clear();
      m_EmailAddresses.Clear();
      m_PhoneNumbers.Clear();
      m_ConnectionInformations.Clear();
      m_BandwithInformations.Clear();
      m_TimeDescriptions.Clear();
      m_TimeZoneAdjustments.Clear();
      m_EncryptionKeys.Clear();
      m_SessionAttributes.Clear();
      m_MediaDescriptions.Clear();

			for (Int32 i = 0; i < sdp.m_SessionInformations.Count; i++)
			{
				m_SessionInformations.Add(sdp.m_SessionInformations[i]);
			}
			for (Int32 i = 0; i < sdp.m_UriOfDescriptions.Count; i++)
			{
				m_UriOfDescriptions.Add(sdp.m_UriOfDescriptions[i]);
			}
			for (Int32 i = 0; i < sdp.m_EmailAddresses.Count; i++)
			{
				m_EmailAddresses.Add(sdp.m_EmailAddresses[i]);
			}
			for (Int32 i = 0; i < sdp.m_PhoneNumbers.Count; i++)
			{
				m_PhoneNumbers.Add(sdp.m_PhoneNumbers[i]);
			}
			for (Int32 i = 0; i < sdp.m_ConnectionInformations.Count; i++)
			{
				m_ConnectionInformations.Add(new ConnectionData(sdp.m_ConnectionInformations[i]));
			}
			for (Int32 i = 0; i < sdp.m_BandwithInformations.Count; i++)
			{
				m_BandwithInformations.Add(sdp.m_BandwithInformations[i]);
			}
			for (Int32 i = 0; i < sdp.m_TimeDescriptions.Count; i++)
			{
				m_TimeDescriptions.Add(new TimeDescription(sdp.m_TimeDescriptions[i]));
			}
			for (Int32 i = 0; i < sdp.m_TimeZoneAdjustments.Count; i++)
			{
				m_TimeZoneAdjustments.Add(sdp.m_TimeZoneAdjustments[i]);
			}
			for (Int32 i = 0; i < sdp.m_EncryptionKeys.Count; i++)
			{
				m_EncryptionKeys.Add(sdp.m_EncryptionKeys[i]);
			}
			for (Int32 i = 0; i < sdp.m_SessionAttributes.Count; i++)
			{
				m_SessionAttributes.Add(new Attribute(sdp.m_SessionAttributes[i]));
			}
			for (Int32 i = 0; i < sdp.m_MediaDescriptions.Count; i++)
			{
        // Copied media blocks are owned by this instance, so their recursive getters use the
        // session attributes copied just above.
        m_MediaDescriptions.Add(new MediaDescription(this, sdp.m_MediaDescriptions[i]));
			}
    }

    public void SetBlackHole()
    {
      for (Int32 i = 0; i < m_ConnectionInformations.Count; i++)
      {
        m_ConnectionInformations[i].ConnectionAddress = "0.0.0.0";
      }
      for (Int32 i = 0; i < m_MediaDescriptions.Count; i++)
      {
        m_MediaDescriptions[i].SetBlackHole();
      }
    }

    /// <summary>
    /// Unknown stands for "no direction attribute": the getters return it when none is found, and
    /// the setters remove the first direction line when given it.
    /// </summary>
    public enum SessionDirection
    {
      unknown,
      sendrecv,
      sendonly,
      recvonly,
      inactive,
    }
    /// <summary>
    /// Active, passive and both correspond to the attribute values "direction:active",
    /// "direction:passive" and "direction:both". Unknown means no such attribute.
    /// </summary>
    public enum RtpSymmetryDirection
    {
      unknown,
      active,
      passive,
      both,
    }
  }
}
