using System;

namespace ZalriRex.Data
{
    [Flags]
	public enum ChatMessageFlags 
    {
        /// <summary>
        /// Bot and Assistant are separate bits and can be combined. None means neither bit is set.
        /// </summary>
        None = 0x00000000,
        Bot = 0x00000010,
        Assistant = 0x00000020,
	}
}
