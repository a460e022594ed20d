/*
 * Holds one request message with Message_Type preset to "IDA" for the data-contract serializers.
 * One shared list, mUIS, backs Deact_upUI, Deact_aUI and internalUIS. Deact_Type picks which of
 * the two arrays exposes that list, so the same identifiers go out under one name or the other,
 * never both.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CalvaFen
{
    [DataContract]
    public class IDA_RequestType
    {
        [DataMember]
        public String Message_Type { get { return this.mMessage_Type; } set { this.mMessage_Type = value; } }
        [DataMember]
        public String Code { get { return this.mCode; } set { this.mCode = value; } }
        [DataMember]
        public String EO_ID { get { return this.mEO_ID; } set { this.mEO_ID = value; } }
        [DataMember]
        public Int32 Deact_Type { get { return this.mDeact_Type; } set { this.mDeact_Type = value; } }
        [DataMember]
        public Int32 Deact_Reason1 { get { return this.mDeact_Reason1; } set { this.mDeact_Reason1 = value; } }
        [DataMember]
        public String Deact_Reason2 { get { return this.mDeact_Reason2; } set { this.mDeact_Reason2 = value; } }
        [DataMember]
        public String Deact_Reason3 { get { return this.mDeact_Reason3; } set { this.mDeact_Reason3 = value; } }
        [DataMember]
        public String[] Deact_upUI {
            get
            {
                // Deact_Type 1 returns a new array copied from the list. Any other value,
                // including the default 0, gives null, which is still written because
                // EmitDefaultValue is left on.
                if (this.Deact_Type == 1)
                {
                    return mUIS.ToArray();
                }
                else
                {
                    return null;
                }
            }
            // Appends rather than replaces, and Deact_aUI appends to the same list, so values set
            // through both end up together.
            set { this.mUIS.AddRange(value); }
        }
        [DataMember]
        public String[] Deact_aUI
        {
            get
            {
                if (this.Deact_Type == 2)
                {
                    return mUIS.ToArray();
                }
                else
                {
                    return null;
                }
            }
            set { this.mUIS.AddRange(value); }
        }
        /// <summary>
        /// Not a data member, so it is never serialized. It hands out the list itself, and
        /// replacing it changes what both arrays return. Example: Deact_Type 2 with internalUIS
        /// holding two items makes Deact_aUI a two-item array and Deact_upUI null.
        /// </summary>
        public List<string> internalUIS
        {
            get
            {
                return this.mUIS;
            }
            set
            {
                this.mUIS = value;
            }
        }
        [DataMember]
        public String Event_Time { get { return this.mEvent_Time; } set { this.mEvent_Time = value; } }
        [DataMember]
        public String Message_Time_Long { get { return this.mMessage_Time_Long; } set { this.mMessage_Time_Long = value; } }

        private String mMessage_Type = "IDA";
        private String mCode = "";
        private String mEO_ID = "";
        private Int32 mDeact_Type = 0;
        private Int32 mDeact_Reason1 = 0;
        private String mDeact_Reason2 = "";
        private String mDeact_Reason3 = "";
        private List<String> mUIS = new List<string>();
        private String mEvent_Time = "";
        private String mMessage_Time_Long = "";
    }
}
