/*
 * Lets a class carry one or more version-and-priority marks. Every public constructor chains to
 * the private one, so Priority is 100 before the version is set.
 */
using System;

namespace Belnolia.Install
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class AutomaticUpdateAttribute : Attribute
    {
        private Version impactedVersion;

        private int priority;

        public Version Version
        {
            get { return impactedVersion; }
            set { this.impactedVersion = value; }
        }

        public int Priority
        {
            get { return priority; }
            set { this.priority = value; }
        }

        private AutomaticUpdateAttribute()
        {
            Priority = 100;
        }

        public AutomaticUpdateAttribute(string impactedVersion)
            : this()
        {
            // Parsing follows System.Version rules: "1.2" leaves build and revision at -1, and
            // malformed text throws when the attribute is built.
            Version = new Version(impactedVersion);
        }

        public AutomaticUpdateAttribute(int impactedMajor, int impactedMinor, int impactedBuild, int impactedPrivate)
            : this()
        {
            Version = new Version(impactedMajor, impactedMinor, impactedBuild, impactedPrivate);
        }

        public AutomaticUpdateAttribute(Version impactedVersion)
            : this()
        {
            // Cloning keeps later changes to the caller's Version object out of this attribute; a
            // null argument throws here.
            Version = (Version)impactedVersion.Clone();
        }
    }
}
