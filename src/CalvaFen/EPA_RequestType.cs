/*
 * Holds one request message for the data-contract serializers, with Message_Type preset to "EPA"
 * and the other strings preset to empty. Every member except Aggregation_Type is a plain
 * field-backed property. Aggregation_Type is worked out on each read from whether the two lists
 * are set and non-empty, and any value written to it is discarded, so callers control it only by
 * filling Aggregated_UIs1 and Aggregated_UIs2.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CalvaFen
{
    [DataContract]
    public class EPA_RequestType
    {
        [DataMember]
        public String Message_Type { get { return this.mMessage_Type; } set { this.mMessage_Type = value; } }
        [DataMember]
        public String Code { get { return this.mCode; } set { this.mCode = value; } }
        [DataMember]
        public String EO_ID { get { return this.mEO_ID; } set { this.mEO_ID = value; } }
        [DataMember]
        public String F_ID { get { return this.mF_ID; } set { this.mF_ID = value; } }
        [DataMember]
        public String Event_Time { get { return this.mEvent_Time; } set { this.mEvent_Time = value; } }
        [DataMember]
        public String Message_Time_Long { get { return this.mMessage_Time_Long; } set { this.mMessage_Time_Long = value; } }
        [DataMember]
        public String aUI { get { return this.maUI; } set { this.maUI = value; } }
        [DataMember]
        public Int32 Aggregation_Type { get
        {
            // Yields 0 when neither list has items, 1 when only the first does, 2 when only the
            // second does and 3 when both do; a null list counts as empty. For example, one item
            // in Aggregated_UIs1 and an empty Aggregated_UIs2 gives 1.
            Int32 retValue = 0;
            if(this.Aggregated_UIs1 != null && this.Aggregated_UIs2 != null)
            {
                if(this.Aggregated_UIs1.Count > 0 &&  this.Aggregated_UIs2.Count>0)
                    retValue=3;
                else if(this.Aggregated_UIs1.Count > 0)
                    retValue=1;
                else if(this.Aggregated_UIs2.Count > 0)
                    retValue=2;
                return retValue;
            }
            else
            {
                // At most one list is non-null on this branch, so the second check can never
                // overwrite a 1 set by the first.
                if(this.Aggregated_UIs1 != null)
                {
                    if(this.Aggregated_UIs1.Count > 0)
                        retValue=1;
                }
                if(this.Aggregated_UIs2 != null)
                {
                    if(this.Aggregated_UIs2.Count > 0)
                        retValue=2;
                }
                return retValue;
            }
        } set { } }
        /// <summary>
        /// These three start null and, with EmitDefaultValue off, are left out of the serialized
        /// output until assigned.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<String> Aggregated_UIs1 { get { return this.mAggregated_UIs1; } set { this.mAggregated_UIs1 = value; } }
        [DataMember(EmitDefaultValue = false)]
        public List<String> Aggregated_UIs2 { get { return this.mAggregated_UIs2; } set { this.mAggregated_UIs2 = value; } }
        [DataMember(EmitDefaultValue = false)]
        public String aUI_comment { get { return this.maUI_comment; } set { this.maUI_comment = value; } }

        private String mMessage_Type = "EPA";
        private String mCode = "";
        private String mEO_ID = "";
        private String mF_ID = "";
        private String mEvent_Time = "";
        private String maUI = "";
        private List<String> mAggregated_UIs1 = null;
        private List<String> mAggregated_UIs2 = null;
        private String maUI_comment = null;
        private String mMessage_Time_Long = "";
    }
}
