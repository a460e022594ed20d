/*
 * Holds one request message with Message_Type preset to "IRA", a list aUI and a Req_Quantity
 * derived from it, for the data-contract serializers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CalvaFen
{
    [DataContract]
    public class IRA_RequestType
    {
        [DataMember]
        public String Message_Type { get { return this.mMessage_Type; } set { this.mMessage_Type = value; } }
        [DataMember]
        public String Code { get { return this.mCode; } set { this.mCode = value; } }
        [DataMember]
        public String Event_Time { get { return this.mEvent_Time; } set { this.mEvent_Time = value; } }
        [DataMember]
        public String EO_ID { get { return this.mEO_ID; } set { this.mEO_ID = value; } }
        [DataMember]
        public String F_ID { get { return this.mF_ID; } set { this.mF_ID = value; } }
        /// <summary>
        /// Recomputed on each read as the current item count of aUI, so three items give 3. Writes
        /// are ignored, and aUI must stay non-null for this to be read.
        /// </summary>
        [DataMember]
        public Int32 Req_Quantity { get { return maUI.Count; } set { } }
        [DataMember]
        public List<String> aUI { get { return this.maUI; } set { this.maUI = value; } }
        [DataMember]
        public String Message_Time_Long { get { return this.mMessage_Time_Long; } set { this.mMessage_Time_Long = value; } }

        private String mMessage_Type = "IRA";
        private String mCode = "";
        private String mEvent_Time = "";
        private String mEO_ID = "";
        private String mF_ID = "";
        /// <summary>
        /// Starts empty, so a new instance reports Req_Quantity 0.
        /// </summary>
        private List<String> maUI = new List<string>();
        private String mMessage_Time_Long = "";
    }
}
