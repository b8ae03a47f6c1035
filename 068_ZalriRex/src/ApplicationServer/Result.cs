using System;

namespace ZalriRex.ApplicationServer
{
    // Result, PartyResult and PartyArrayResult moved here from 006's
    // RecordingSettingsDestinationResults.Repeat.cs, whose other classes repeat 068's and stay out of
    // the build.
    public class Result
    {
        private ResultCode m_code;
        private string m_Description;

        public ResultCode Code
        {
            get { return this.m_code; }
        }

        public string Description
        {
            get { return this.m_Description; }
        }

        /// <summary>
        /// Only ResultCode.Success counts as success. Any other code, including those from the
        /// description overloads, is a failure.
        /// </summary>
        public Boolean IsSuccess
        {
            get { return this.m_code == ResultCode.Success; }
        }

        public Result(ResultCode code)
        {
            this.m_code = code;
            this.m_Description = System.String.Empty;
        }

        public Result(ResultCode code, string description)
        {
            this.m_code = code;
            this.m_Description = description;
        }

        /// <summary>
        /// The full exception text, including its stack trace, becomes the description. A null
        /// exception throws here.
        /// </summary>
        public Result(Exception exception)
        {
            this.m_code = ResultCode.Failed;
            this.m_Description = exception.ToString();
        }
    }

    public class PartyResult : Result
    {
        private ICtiParty m_party;
        public ICtiParty Party
        {
            get { return this.m_party; }
        }

        public PartyResult(ICtiParty party)
            : base(ResultCode.Success)
        {
            this.m_party = party;
        }

        public PartyResult(ResultCode code)
            : this(code, String.Empty)
        {
        }

        public PartyResult(ResultCode code, string description)
            : base(code, description)
        {
        }

        public PartyResult(Exception exception)
            : base(exception)
        {
        }
    }

    public class PartyArrayResult : Result
    {
        private ICtiParty[] m_parties;
        public ICtiParty[] Parties
        {
            get { return this.m_parties; }
        }

        public PartyArrayResult(ICtiParty[] parties)
            : base(ResultCode.Success)
        {
            this.m_parties = parties;
        }

        public PartyArrayResult(ResultCode code)
            : this(code, String.Empty)
        {
        }

        public PartyArrayResult(ResultCode code, string description)
            : base(code, description)
        {
        }

        public PartyArrayResult(Exception exception)
            : base(exception)
        {
        }
    }
}
