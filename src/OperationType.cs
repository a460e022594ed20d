/*
 * Holds one operation's settings as four mutable fields: a code, an endpoint string and two flags.
 * The parameterless constructor leaves the strings empty and the flags false.
 */
using System;

namespace CalvaFen
{
    public class OperationType
    {
        private String operationCode = "";
        private String endpoint = "";
        private Boolean dentsu = false;
	private Boolean dentsuRouter = false;

        public OperationType() { }
        /// <summary>
        /// Arguments are stored in order without checks, so null strings are kept as given.
        /// </summary>
        public OperationType(string iOpCode, string iEndpoint, Boolean iDentsu, Boolean iDentsuRouter)
        {
            operationCode = iOpCode;
            endpoint = iEndpoint;
            dentsu = iDentsu;
	    dentsuRouter = iDentsuRouter;
        }

        public string OperationCode
        {
            get { return operationCode; }
            set { operationCode = value; }
        }

        public string Endpoint
        {
            get { return endpoint; }
            set { endpoint = value; }
        }

        public Boolean Dentsu
        {
            get { return dentsu; }
            set { dentsu = value; }
        }

	public Boolean DentsuRouter
	{
		get { return dentsuRouter; }
		set { dentsuRouter = value; }
	}
    }
}
