/*
 * Holds one request message with Message_Type preset to "EPR". It carries the same payment and
 * payer data as EPR_RequestType_v1, but the payer address is split across Payer_Address_1 to
 * Payer_Address_3 and there is no single Payer_Address member. Every member is a plain
 * field-backed property except UI_Type, which always reads null and ignores writes. Strings start
 * empty, numbers start at zero and both lists start empty, so a newly built instance writes every
 * member except UI_Type. Declaration order has no effect on the serialized order, since no Order
 * is set on the attributes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CalvaFen
{
    [DataContract]
    public class EPR_RequestType_v2
    {
        [DataMember]
        public String Message_Type { get { return this.mMessage_Type; } set { this.mMessage_Type = value; } }
        [DataMember]
        public String Code { get { return this.mCode; } set { this.mCode = value; } }
        [DataMember]
        public String EO_ID { get { return this.mEO_ID; } set { this.mEO_ID = value; } }
        [DataMember]
        public String Event_Time { get { return this.mEvent_Time; } set { this.mEvent_Time = value; } }
        [DataMember]
        public String Message_Time_Long { get { return this.mMessage_Time_Long; } set { this.mMessage_Time_Long = value; } }
        [DataMember]
        public String Payment_Date { get { return this.mPayment_Date; } set { this.mPayment_Date = value; } }
        [DataMember]
        public Int32 Payment_Type { get { return this.mPayment_Type; } set { this.mPayment_Type = value; } }
        [DataMember]
        public Double Payment_Amount { get { return this.mPayment_Amount; } set { this.mPayment_Amount = value; } }
        [DataMember]
        public String Payment_Currency { get { return this.mPayment_Currency; } set { this.mPayment_Currency = value; } }
        [DataMember]
        public Int32 Payment_Payer1 { get { return this.mPayment_Payer1; } set { this.mPayment_Payer1 = value; } }
        [DataMember]
        public String Payment_Payer2 { get { return this.mPayment_Payer2; } set { this.mPayment_Payer2 = value; } }
        [DataMember]
        public String Payer_Name { get { return this.mPayer_Name; } set { this.mPayer_Name = value; } }
        /// <summary>
        /// The three address lines are independent strings, each written even when empty; nothing
        /// here joins or splits them.
        /// </summary>
        [DataMember]
        public String Payer_Address_1 { get { return this.mPayer_Address_1; } set { this.mPayer_Address_1 = value; } }
        [DataMember]
        public String Payer_Address_2 { get { return this.mPayer_Address_2; } set { this.mPayer_Address_2 = value; } }
        [DataMember]
        public String Payer_Address_3 { get { return this.mPayer_Address_3; } set { this.mPayer_Address_3 = value; } }
        [DataMember]
        public String Payer_CountryReg { get { return this.mPayer_CountryReg; } set { this.mPayer_CountryReg = value; } }
        [DataMember]
        public String Payer_TAX_N { get { return this.mPayer_TAX_N; } set { this.mPayer_TAX_N = value; } }
        [DataMember]
        public String Payment_Recipient { get { return this.mPayment_Recipient; } set { this.mPayment_Recipient = value; } }
        [DataMember]
        public Int32 Payment_Invoice { get { return this.mPayment_Invoice; } set { this.mPayment_Invoice = value; } }
        /// <summary>
        /// Starts as an empty string rather than null, so EmitDefaultValue = false drops it only
        /// once it is set to null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public String Invoice_Paid { get { return this.mInvoice_Paid; } set { this.mInvoice_Paid = value; } }

        /// <summary>
        /// Never serialized: the getter always returns null, which EmitDefaultValue = false omits,
        /// and the setter discards deserialized values.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public String UI_Type { get { return null; } set { } }
        /// <summary>
        /// Both lists start as empty lists, so they are written as empty collections unless set to
        /// null, and code can add items without creating the list first.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<String> upUIs { get { return this.mupUIs; } set { this.mupUIs = value; } }
        [DataMember(EmitDefaultValue = false)]
        public List<String> aUIs { get { return this.maUIs; } set { this.maUIs = value; } }
        [DataMember(EmitDefaultValue = false)]
        public String Payment_comment { get { return this.mPayment_comment; } set { this.mPayment_comment = value; } }

        private String mMessage_Type = "EPR";
        private String mCode = "";
        private String mEO_ID = "";
        private String mEvent_Time = "";
        private String mMessage_Time_Long = "";
        private String mPayment_Date = "";
        private Int32 mPayment_Type = 0;
        private Double mPayment_Amount = 0;
        private String mPayment_Currency = "";
        private Int32 mPayment_Payer1 = 0;
        private String mPayment_Payer2 = "";
        private String mPayer_Name = "";
        private String mPayer_Address_1 = "";
        private String mPayer_Address_2 = "";
        private String mPayer_Address_3 = "";
        private String mPayer_CountryReg = "";
        private String mPayer_TAX_N = "";
        private String mPayment_Recipient = "";
        private Int32 mPayment_Invoice = 0;
        private String mInvoice_Paid = "";
        /// <summary>
        /// Instances made with new get these empty lists, but the data-contract serializers do not
        /// run field initializers when deserializing, so a list absent from the input stays null.
        /// </summary>
        private List<String> mupUIs = new List<String>();
        private List<String> maUIs = new List<String>();
        private String mPayment_comment = "";
    }
}
