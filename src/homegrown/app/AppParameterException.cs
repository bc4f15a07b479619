/*
 * Carries the parameter name and the check outcome along with the message.
 */
using System;

namespace homegrown.app
{
    public class AppParameterException : Exception
    {
        public AppParameterCheckResult Result { get; private set; }
        public string ParameterName { get; private set; }

        public AppParameterException(string parameterName, AppParameterCheckResult result, string message)
            : base(message)
        {
            this.ParameterName = parameterName;
            this.Result = result;
        }
    }
}
