/*
 * Holds the fields of one EIV request as a data contract that a serializer such as
 * DataContractJsonSerializer turns into a JSON object and back. Each public property only reads or
 * writes its own private backing field, except UI_Type, which is computed from the upUIs and aUIs
 * lists at read time and ignores anything written to it. Members marked EmitDefaultValue = false
 * are left out of the output while they hold null. A fresh object starts with Message_Type "EIV",
 * zeros, empty strings or null, and three empty product lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

//##############################################################################
// Define JSON interface for EIV request
//##############################################################################
namespace CalvaFen
{
   /// <summary>
   /// Only members marked DataMember are part of the contract, so the private m-prefixed fields
   /// never appear in the JSON themselves. Without an Order setting, data contract serializers
   /// write members in alphabetical order, not in the order they are declared here.
   /// </summary>
   [DataContract]
   public class EIV_RequestType_v1
   {
      [DataMember] public String Message_Type
      {
         get { return mMessage_Type; }
         set { mMessage_Type = value; }
      }
      /// <summary>
      /// Field initializers run only when the object is built with new. Data contract
      /// deserialization does not run them, so a JSON input without Message_Type leaves this field
      /// null rather than "EIV".
      /// </summary>
      private string mMessage_Type = "EIV";
      
      [DataMember] public String Code
      {
         get { return mCode; }
         set { mCode = value; }
      }
      private string mCode = "";
      
      [DataMember] public String EO_ID
      {
         get { return mEO_ID; }
         set { mEO_ID = value; }
      }
      private string mEO_ID = "";
      
      [DataMember] public String Event_Time
      {
         get { return mEvent_Time; }
         set { mEvent_Time = value; }
      }
      private string mEvent_Time = "";
      
      [DataMember] public Int32 Invoice_Type1
      {
         get { return mInvoice_Type1; }
         set { mInvoice_Type1 = value; }
      }
      private Int32 mInvoice_Type1 = 0;
      
      /// <summary>
      /// EmitDefaultValue = false drops the member only when it holds null. Because the field
      /// starts as "", Invoice_Type2 is still written as an empty string unless the caller sets it
      /// to null.
      /// </summary>
      [DataMember(EmitDefaultValue = false)] public String Invoice_Type2
      {
         get { return mInvoice_Type2; }
         set { mInvoice_Type2 = value; }
      }
      private string mInvoice_Type2 = "";
      
      [DataMember] public String Invoice_Number
      {
         get { return mInvoice_Number; }
         set { mInvoice_Number = value; }
      }
      private string mInvoice_Number = "";
      
      [DataMember] public String Invoice_Date
      {
         get { return mInvoice_Date; }
         set { mInvoice_Date = value; }
      }
      private string mInvoice_Date = "";
      
      [DataMember] public String Invoice_Seller
      {
         get { return mInvoice_Seller; }
         set { mInvoice_Seller = value; }
      }
      private string mInvoice_Seller = "";
      
      [DataMember] public Int32 Invoice_Buyer1
      {
         get { return mInvoice_Buyer1; }
         set { mInvoice_Buyer1 = value; }
      }
      private Int32 mInvoice_Buyer1 = 0;
      
      [DataMember(EmitDefaultValue = false)] public String Invoice_Buyer2
      {
         get { return mInvoice_Buyer2; }
         set { mInvoice_Buyer2 = value; }
      }
      /// <summary>
      /// This field and the buyer fields below start as null and have EmitDefaultValue = false.
      /// Their keys are therefore absent from the JSON until a value is assigned, and setting one
      /// back to null removes the key again.
      /// </summary>
      private string mInvoice_Buyer2 = null;
      
      [DataMember(EmitDefaultValue = false)] public String Buyer_Name
      {
         get { return mBuyer_Name; }
         set { mBuyer_Name = value; }
      }
      private string mBuyer_Name = null;
      
      [DataMember(EmitDefaultValue = false)] public String Buyer_Address
      {
         get { return mBuyer_Address; }
         set { mBuyer_Address = value; }
      }
      private string mBuyer_Address = null;
      
      [DataMember(EmitDefaultValue = false)] public string Buyer_CountryReg
      {
         get { return mBuyer_CountryReg; }
         set { mBuyer_CountryReg = value; }
      }
      private string mBuyer_CountryReg = null;
      
      [DataMember(EmitDefaultValue = false)] public string Buyer_TAX_N
      {
         get { return mBuyer_TAX_N; }
         set { mBuyer_TAX_N = value; }
      }
      private string mBuyer_TAX_N = null;
      
      [DataMember] public Int32 First_Seller_EU
      {
         get { return mFirst_Seller_EU; }
         set { mFirst_Seller_EU = value; }
      }
      private Int32 mFirst_Seller_EU = 0;
      
      [DataMember(EmitDefaultValue = false)] public List < String > Product_Items_1
      {
         get { return mProduct_Items_1; }
         set { mProduct_Items_1 = value; }
      }
      /// <summary>
      /// An empty list is not null, so Product_Items_1 is written as [] despite EmitDefaultValue =
      /// false. Only assigning null removes the key. The same holds for Product_Items_2 and
      /// Product_Price.
      /// </summary>
      private List < String > mProduct_Items_1 = new List < string > ();
      
      [DataMember(EmitDefaultValue = false)] public List < String > Product_Items_2
      {
         get { return mProduct_Items_2; }
         set { mProduct_Items_2 = value; }
      }
      private List < String > mProduct_Items_2 = new List < string > ();
      
      [DataMember(EmitDefaultValue = false)] public List < Double > Product_Price
      {
         get { return mProduct_Price; }
         set { mProduct_Price = value; }
      }
      private List < Double > mProduct_Price = new List < double > ();
      
      [DataMember] public double Invoice_Net
      {
         get { return mInvoice_Net; }
         set { mInvoice_Net = value; }
      }
      private double mInvoice_Net = 0.0;
      
      [DataMember] public String Invoice_Currency
      {
         get { return mInvoice_Currency; }
         set { mInvoice_Currency = value; }
      }
      private string mInvoice_Currency = "";
      
      /// <summary>
      /// Derived from the two lists and never stored: 3 when both are non-empty, 1 when only upUIs
      /// has entries, 2 when only aUIs has entries, otherwise 0. A null list counts as empty. For
      /// example, upUIs = ["a","b"] and aUIs = [] gives 1.
      /// </summary>
      [DataMember] public Int32 UI_Type
      {
         get
         {
            Int32 uiType = 0;
            // Both lists are checked for null before Count is read, so an unset list cannot throw
            // here. The single-list branches below cover the case where only one of them was
            // assigned.
            if ((mupUIs != null) && (maUIs != null))
            {
               if ((mupUIs.Count > 0) && (maUIs.Count > 0)) { uiType = 3; }
               else if (mupUIs.Count > 0) { uiType = 1; }
               else if (maUIs.Count > 0) { uiType = 2; }
               return uiType;
            }
            else if (mupUIs != null)
            {
               if (mupUIs.Count > 0) { uiType = 1; }
            }
            else if (maUIs != null)
            {
               if (maUIs.Count > 0) { uiType = 2; }
            }
            return uiType;
         }
         // The empty setter lets the serializer treat UI_Type as a read-write member. A UI_Type
         // value read from JSON is discarded, and the getter recomputes it from the lists.
         set{  }
      }
      
      [DataMember(EmitDefaultValue = false)] public List < String > upUIs
      {
         get { return mupUIs; }
         set { mupUIs = value; }
      }
      /// <summary>
      /// upUIs and aUIs start as null, so with EmitDefaultValue = false neither key is written
      /// until a list is assigned. UI_Type reads 0 in that state.
      /// </summary>
      private List < string > mupUIs = null;
      
      [DataMember(EmitDefaultValue = false)] public List < string > aUIs
      {
         get { return maUIs; }
         set { maUIs = value; }
      }
      private List < string > maUIs = null;
      
      [DataMember] public String Invoice_comment
      {
         get { return mInvoice_comment; }
         set { mInvoice_comment = value; }
      }
      /// <summary>
      /// This member has no EmitDefaultValue = false, so the null default is written out as a JSON
      /// null instead of the key being left out.
      /// </summary>
      private string mInvoice_comment = null;

      [DataMember] public String Message_Time_Long
      {
         get { return mMessage_Time_Long; }
         set { mMessage_Time_Long = value; }
      }
      /// <summary>
      /// Always written. It starts as an empty string on a fresh object and is null after
      /// deserializing JSON that lacks this key.
      /// </summary>
      private string mMessage_Time_Long = "";

    }// End class EIV_RequestType_v1
}// End namespace CalvaFen
