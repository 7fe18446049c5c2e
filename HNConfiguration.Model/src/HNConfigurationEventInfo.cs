/*
 * Event data made of a subject and a body; the subject-only constructor sets Body to an empty
 * string instead of leaving it null.
 */
using System;

namespace HNConfiguration.Model
{
	public class HNConfigurationEventInfo : EventArgs
	{
        public readonly string Subject;
        public readonly string Body; 
        
        public HNConfigurationEventInfo(string subject) : base()
        {
            Subject = subject;
            Body = "";
        }

        public HNConfigurationEventInfo(string subject, string body) : base()
        {
            Subject = subject;
            Body = body;
        }

    }
}
