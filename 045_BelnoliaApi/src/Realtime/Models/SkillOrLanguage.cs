using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using Belnolia.Api.Admin.Models;

namespace Belnolia.Api.Realtime.Models
{
    [Serializable()]
#if BELNOLIA
    [DataContract(IsReference = true, Namespace = ApiConstants.ModelNamespace)]
#else
    [DataContract()]
#endif
	[Description("Skill or language request")]
	public class SkillOrLanguage
	{
		[DataMember(IsRequired = true)]
		[Description("Skill identifier")]
		public string Id { get; set; }

		[DataMember(IsRequired = true)]
		[Description("Initial requested skill or language level.")]
		public float InitialLevel { get; set; }

		[DataMember(IsRequired = true)]
		[Description("Final requested skill or language level.")]
		public float FinalLevel { get; set; }

		[DataMember(IsRequired = true, EmitDefaultValue = true)]
		[DefaultValue(0f)]
		[Description("Time to decrease requested value to FinalLevel, in seconds.")]
		public float DecreaseDuration { get; set; }
    }

    [Serializable()]
#if BELNOLIA
    [DataContract(IsReference = true, Namespace = ApiConstants.ModelNamespace)]
#else
    [DataContract()]
#endif
    [Description("Skill or language request")]
    [TrackModifiedProperties(true)]
    public class SkillOrLanguageData
    {
        [DataMember(IsRequired = true)]
        [Description("Skill identifier")]
        public string Id { get; set; }

        [DataMember(IsRequired = true)]
        [Description("Initial requested skill or language level.")]
        public float InitialLevel { get; set; }

        [DataMember(IsRequired = true)]
        [Description("Final requested skill or language level.")]
        public float FinalLevel { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Time to decrease requested value to FinalLevel, in seconds.")]
        public float? DecreaseDuration { get; set; }
    }
}
