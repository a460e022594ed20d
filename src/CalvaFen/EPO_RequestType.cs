/*
 * Holds the fields of one EPO request as a JSON data contract: identifiers, an event time, the
 * order number and date, and an optional comment. UI_Type is not stored. It is computed from the
 * upUIs and aUIs lists each time it is read, and any value written to it is ignored. The UI lists
 * and the comment start as null and are left out of the JSON until assigned. A fresh object starts
 * with Message_Type "EPO".
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

//##############################################################################
// Define JSON interface for EPO_REQUEST
//##############################################################################
namespace CalvaFen
{
   [DataContract]
   public class EPO_RequestType
   {
      [DataMember] public String Message_Type
      {
         get { return mMessage_Type; }
         set { mMessage_Type = value; }
      }
      private string mMessage_Type = "EPO";
      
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
      
      [DataMember] public String Order_Number
      {
         get { return mOrder_Number; }
         set { mOrder_Number = value; }
      }
      private string mOrder_Number = "";
      
      [DataMember] public String Order_Date
      {
         get { return mOrder_Date; }
         set { mOrder_Date = value; }
      }
      private string mOrder_Date = "";
      
      /// <summary>
      /// Returns 3 when both lists have entries, 1 when only upUIs does, 2 when only aUIs does, and
      /// 0 otherwise, treating null as empty. For example, upUIs = ["u"] with aUIs null gives 1.
      /// </summary>
      [DataMember] public int UI_Type
      {
         get
         {
            int uiType = 0;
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
         // The empty setter lets the serializer accept the member. A deserialized UI_Type never
         // overrides the computed value.
         set { }
      }
      
      [DataMember(EmitDefaultValue = false)] public List < String > upUIs
      {
         get { return mupUIs; }
         set { mupUIs = value; }
      }
      /// <summary>
      /// The null default together with EmitDefaultValue = false keeps upUIs and aUIs out of the
      /// JSON until a list is assigned. An assigned empty list is still written as [].
      /// </summary>
      private List < string > mupUIs = null;
      
      [DataMember(EmitDefaultValue = false)] public List < string > aUIs
      {
         get { return maUIs; }
         set { maUIs = value; }
      }
      private List < string > maUIs = null;
      
      [DataMember(EmitDefaultValue = false)] public String Order_comment
      {
         get { return mOrder_comment; }
         set { mOrder_comment = value; }
      }
      /// <summary>
      /// The key is omitted while the comment is null. An empty string is written out.
      /// </summary>
      private string mOrder_comment = null;

      [DataMember] public String Message_Time_Long
      {
         get { return mMessage_Time_Long; }
         set { mMessage_Time_Long = value; }
      }
      private string mMessage_Time_Long = "";

    }// End class EPO_RequestType
}// End namespace CalvaFen
