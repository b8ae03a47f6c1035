using System;
using System.Runtime;
using System.Runtime.Serialization;
using System.Reflection;
using System.Xml;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;

using ZalriRex.Data;

namespace ZalriRex.Admin
{
	/// <summary>
	/// Defines options that can be set for a context after the wrapup process.
	/// </summary>
	public static class PostWrapupOptionHelper
	{
		/// <summary>
		/// Gets the options that are allowed.
		/// </summary>
		/// <param name="val">The encoded form</param>
		/// <returns>Options that are allowed.</returns>
		public static PostWrapupOption AllowedOptions(int val)
		{
			// Denied options sit in the upper 16 bits and allowed options in the lower 16. A bit
			// set in both halves counts as denied: 0x20003 gives denied 0x2 and allowed 0x3 & ~0x2
			// = 0x1.
			int nDenied = val >> 16;
			int nProtoResult = val & 0xFFFF; // better readability
			return ((PostWrapupOption)nProtoResult & ~(PostWrapupOption)nDenied);		}

		/// <summary>
		/// Gets the options that are denied.
		/// </summary>
		/// <param name="val">The encoded form</param>
		/// <returns>Options that are denied.</returns>
		public static PostWrapupOption DeniedOptions(int val)
		{
			return (PostWrapupOption)(val >> 16);
		}

		/// <summary>
		/// Computes the encoded form.
		/// </summary>
		/// <param name="allowed">The options to set as allowed.</param>
		/// <param name="denied">The options to set as denied.</param>
		/// <returns>The encoded form.</returns>
		public static int ComputeEncodedForm(PostWrapupOption allowed, PostWrapupOption denied)
		{
			// Both sets must fit in 16 bits, or allowed spills into the denied half. Allowed 0x1
			// with denied 0x2 gives 0x20001.
			return ((int)denied << 16) + (int)allowed;
		}

		/// <summary>
		/// Computes the encoded form of a set of options, based on an initial set.
		/// </summary>
		/// <param name="initialValue">The initial encoded form to take into account.</param>
		/// <param name="toAllow">The options to set as allowed.</param>
		/// <param name="toDeny">The options to set as denied.</param>
		/// <returns>The encoded form.</returns>
		public static int ComputeEncodedForm(int initialValue, PostWrapupOption toAllow, PostWrapupOption toDeny)
		{
			// New denials are added, old denials that are now allowed are cleared, and allowed
			// bits are unioned. From 0x20001, allowing 0x2 and denying 0x4 gives 0x40003.
			return (((int)toDeny | ((int)DeniedOptions(initialValue) & ~(int)toAllow)) << 16) + 
				((int)toAllow | (int)AllowedOptions(initialValue));
		}

		/// <summary>
		/// Computes the encoded form of a set of options, based on an initial set. 
		/// Also, revert to default options not in the list.
		/// </summary>
		/// <param name="initialValue">The initial encoded form to take into account.</param>
		/// <param name="toInherit">The options that revert to the default setting.</param>
		/// <returns>The encoded form.</returns>
		public static int ComputeEncodedForm(int initialValue, PostWrapupOption toInherit)
		{
			// Clears the inherited bits from both halves, so they are neither allowed nor denied:
			// 0x40003 with toInherit 0x1 gives 0x40002.
			return (((int)DeniedOptions(initialValue) & ~(int)toInherit) << 16) + 
				((int)AllowedOptions(initialValue) & ~(int)toInherit);
		}

	}

	/// <summary>
	/// Summary description for AdminObject.
	/// </summary>
	[Serializable]
	public abstract class AdminObject : ISerializable
	{
		#region Members

		protected byte[] m_TimeStamp;
		protected int m_State;
		private string m_CreatorId;
		private DateTime m_CreationDate = DateTime.Now;
		private string m_LastModifiedBy;
		private DateTime m_LastModification = DateTime.Now;
        private string m_CreatorDescription;
        private string m_LastModifiedByDescription;

		#endregion

		#region Properties

		protected abstract string FullTypeName
		{
			get;
		}

		#endregion

		#region Constructors/Destructor

		public AdminObject()
		{}

		/// <summary>
		/// Copies state and audit fields but not TimeStamp, so the copy never equals the source
		/// until a timestamp is set.
		/// </summary>
		public AdminObject(AdminObject ao)
		{
			m_State = ao.State;
			m_CreatorId = ao.m_CreatorId;
			m_LastModification = ao.m_LastModification;
			m_LastModifiedBy = ao.m_LastModifiedBy;
            m_LastModifiedByDescription = ao.m_LastModifiedByDescription;
            m_CreatorDescription = ao.m_CreatorDescription;
            m_CreationDate = ao.CreationDate;
		}

		/// <summary>
		/// Values are keyed by member position ("0", "1", ...), so the field list must match the
		/// one present when the data was written. XmlDocument fields arrive as strings produced by
		/// Zip.
		/// </summary>
		public AdminObject(SerializationInfo info, StreamingContext context)
		{
			
			System.Reflection.MemberInfo[] members = FormatterServices.GetSerializableMembers(this.GetType(), context);

			object[] dat = new object[members.Length];
			Type memberType = null;
			for (int i=0;i<members.Length;i++)
			{
				if (members[i] is FieldInfo)
				{
					memberType = ((FieldInfo)members[i]).FieldType;
				}
				else if (members[i] is PropertyInfo)
				{
					memberType = ((PropertyInfo)members[i]).PropertyType;
				}

				if (!Attribute.IsDefined(members[i], typeof(NonSerializedAttribute)))
				{
					if (memberType == typeof(XmlDocument))
					{
						XmlDocument doc = null;

						string s = info.GetString(i.ToString());
						if (s == null)
						{
							dat[i] = null;
						}
						else 
						{
							doc = new XmlDocument();
							doc.LoadXml(AdminObject.Unzip(s));
							dat[i] = doc;
						}
					}
					else
					{
						dat[i] = info.GetValue(i.ToString(), memberType);
					}
				}
			}
			// Writes fields directly, so property setters are not run.
			System.Runtime.Serialization.FormatterServices.PopulateObjectMembers(this, members, dat);
		}

		#endregion
		
		#region Public properties

		[DBSerializableField(Description = "TimeStamp used for changes detection.", Nullable = true, FieldType=System.Data.SqlDbType.Timestamp)]
		public byte[] TimeStamp { get { return m_TimeStamp; } set { m_TimeStamp = value; } }

		[DBSerializableField(Default="10", Description = "Object's state", Nullable = true),
		DBIndexField(IndexName="IX_STATE")]
		public virtual int State { get { return m_State; } set { m_State = value; } }

		[DBSerializableField(Length=32, Collate = "Latin1_General_BIN", Nullable = true, FieldType=System.Data.SqlDbType.Char, Description = "Owner unique identifier. To be related to Agents.Id"),
		DBXmlIgnore]
		public string CreatorId { get { return m_CreatorId; } set { m_CreatorId = value; } }
		
		[DBSerializableField(Default="getdate()", Description = "The creation date", Nullable = true),
		DBXmlIgnore]
		public DateTime CreationDate { get { return m_CreationDate; } set { m_CreationDate = value; } }

		[DBSerializableField(Length=32, Collate = "Latin1_General_BIN", Nullable = true, FieldType=System.Data.SqlDbType.Char, Description = "Unique identifier of the user that did the last modifications"),
		DBXmlIgnore]
		public string LastModifiedBy { get { return m_LastModifiedBy; } set { m_LastModifiedBy = value; } }

		[DBSerializableField(Default="getdate()", Description = "The last modification date", Nullable = true),
		DBXmlIgnore]
		public DateTime LastModification { get { return m_LastModification; } set { m_LastModification = value; } }

        public string CreatorDescription { get { return m_CreatorDescription; } set { m_CreatorDescription = value; } }

        public string LastModifiedByDescription { get { return m_LastModifiedByDescription; } set { m_LastModifiedByDescription = value; } }

        #endregion

        #region Virtual methods

        /// <summary>
        /// Mirrors the deserialization constructor: one entry per member, keyed by position, with
        /// documents saved as text and passed through Zip.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AssemblyName = "a";
			
			System.Reflection.MemberInfo[] members = FormatterServices.GetSerializableMembers(this.GetType(), context);

			object[] data;
			data = FormatterServices.GetObjectData(this, members);
			Type memberType = null;

			for (int i=0;i<data.Length;i++)
			{
				if (!Attribute.IsDefined(members[i], typeof(NonSerializedAttribute)))
				{
					if (members[i] is FieldInfo)
					{
						memberType = ((FieldInfo)members[i]).FieldType;
					}
					else if (members[i] is PropertyInfo)
					{
						memberType = ((PropertyInfo)members[i]).PropertyType;
					}

					if (memberType == typeof(XmlDocument))
					{
						if (data[i] == null)
						{
							info.AddValue(i.ToString(), null);
						}
						else
						{
							StringBuilder sb = new StringBuilder(512);
							using (XmlWriter writer = XmlWriter.Create(sb))
							{
								((XmlDocument)data[i]).Save(writer);
							}
							info.AddValue(i.ToString(), AdminObject.Zip(sb.ToString()));
						}
					}
					else
					{
						info.AddValue(i.ToString(), data[i]);
					}
				}
			}
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// The output always starts with a marker. It is "1" plus Base64 of the gzipped UTF-8 text,
		/// or "0" plus the text itself when compressing would not make it shorter. A 1000-char
		/// input that compresses to 300 Base64 chars is stored in 301.
		/// </summary>
		internal static string Zip(string input)
		{
			MemoryStream ms = new MemoryStream();
			using(GZipStream zip = new GZipStream(ms, CompressionMode.Compress))
			{
				byte[] data = Encoding.UTF8.GetBytes(input);
				zip.Write(data, 0, data.Length);
			}
			// Read only after the GZipStream is disposed, since disposing writes the gzip trailer.
			byte[] ret = ms.ToArray();
			ms.Close();
			string b64 = Convert.ToBase64String(ret);
			if (input.Length > b64.Length+1)
			{
				return "1"+b64;
			}
			return "0"+input;
		}

		/// <summary>
		/// Input must come from Zip. An empty string throws, and any marker other than '0' is
		/// treated as compressed.
		/// </summary>
		internal static string Unzip(string input)
		{
			if (input[0] == '0')
			{
				return input.Substring(1);
			}

			input = input.Substring(1);

			byte[] data = Convert.FromBase64String(input);
			string ret = null;
			using(GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
			{
				BinaryReader br = new BinaryReader(zip);
				MemoryStream ms = new MemoryStream();
				BinaryWriter bw = new BinaryWriter(ms);
				int nByte = 0;
				byte[] bytes = new byte[100];
				do
				{
					nByte = br.Read(bytes, 0, 100);
					bw.Write(bytes, 0, nByte);
				}while (nByte > 0);
				br.Close();
				ret = Encoding.UTF8.GetString(ms.ToArray());
				bw.Close();
				ms.Close();
			}
			return ret;
		} 

		#endregion

		#region Overriden members

		/// <summary>
		/// Two AdminObjects are equal only when both carry timestamps of the same length and bytes.
		/// Without a timestamp an object does not even equal itself.
		/// </summary>
		internal bool EqualsTimeStamp(object obj)
		{
			if (obj == null || !(obj is AdminObject))
			{
				return base.Equals(obj);
			}

			AdminObject sec = (AdminObject)obj;
			if (m_TimeStamp == null || sec.m_TimeStamp == null || sec.m_TimeStamp.Length != m_TimeStamp.Length) return false;
			for (int i=0;i<m_TimeStamp.Length;i++)
			{
				if (!m_TimeStamp[i].Equals(sec.m_TimeStamp[i]))
				{
					return false;
				}
			}
			return true;
		}

		#endregion

		public override bool Equals(object obj) 
		{
			return EqualsTimeStamp(obj);
		}
	}


	/// <summary>
	/// Helper class for getting job status on long operations
	/// </summary>
	[Serializable]
	public class JobStatus
	{
		#region Members

		private string m_JobId;
		private int m_CurrentProgress;
		private int m_MaxProgress;
		private string[] m_Steps;
		private JobState[] m_StepsStates;
		private bool m_IsCompleted;

		#endregion

		public enum JobState
		{
			NotStarted = -1,
			Failed = 0,
			Finished = 1,
			Running = 2
		};

		#region Constructors/Destructor

		/// <summary>
		/// Default constructor
		/// </summary>
		public JobStatus()
		{
			m_JobId = Guid.NewGuid().ToString();
			m_CurrentProgress = 0;
			m_MaxProgress = 0;
			m_Steps = new string[0];
			m_StepsStates = new JobState[0];
		}

		/// <summary>
		/// Initializes the new instance of <see cref="JobStatus">JobStatus</see> class with pre-defined steps list
		/// </summary>
		/// <param name="steps">Status steps</param>
		public JobStatus(string[] steps)
		{
			m_JobId = Guid.NewGuid().ToString();
			m_CurrentProgress = 0;
			m_MaxProgress = 0;
			// Copied so later changes to the caller's array do not show here. steps must not be
			// null.
			m_Steps = new string[steps.Length];
			Array.Copy(steps, m_Steps, steps.Length);
			m_StepsStates = new JobState[steps.Length];
			// Required because a new array's elements default to 0, which is Failed, not
			// NotStarted.
			for (int i=0;i<m_StepsStates.Length;i++)
			{
				m_StepsStates[i] = JobState.NotStarted;
			}
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Gets or sets the job ID
		/// </summary>
		public string JobId
		{
			get
			{
				return m_JobId;
			}
			set
			{
				m_JobId = value;
			}
		}

		/// <summary>
		/// Gets or sets the job current progress
		/// </summary>
		public int CurrentProgress
		{
			get
			{
				return m_CurrentProgress;
			}
			set
			{
				m_CurrentProgress = value;
			}
		}

		/// <summary>
		/// Gets or sets the job maximum progress
		/// </summary>
		public int MaxProgress
		{
			get
			{
				return m_MaxProgress;
			}
			set
			{
				m_MaxProgress = value;
			}
		}

		/// <summary>
		/// Gets or sets the job status steps
		/// </summary>
		public string[] Steps
		{
			get
			{
				return m_Steps;
			}
			set
			{
				m_Steps = value;
			}
		}

		/// <summary>
		/// Gets or sets steps states
		/// </summary>
		public JobState[] StepsStates
		{
			get
			{
				return m_StepsStates;
			}
			set
			{
				m_StepsStates = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the job is completed
		/// </summary>
		public bool IsCompleted
		{
			get
			{
				return m_IsCompleted;
			}
			set
			{
				m_IsCompleted = value;
			}
		}

		#endregion
	}
}
