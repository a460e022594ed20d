/*
 * Holds the fields of one EVR request as a JSON data contract: identifiers, F_ID, an event time,
 * the UI lists and an optional comment. UI_Type is computed from upUIs and aUIs whenever it is
 * read, and values written to it are ignored. The lists and the comment start as null and are
 * omitted until assigned. A fresh object starts with Message_Type "EVR".
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

//##############################################################################
// Define JSON interface for EVR_REQUEST
//##############################################################################
namespace CalvaFen
{
   [DataContract]
   public class EVR_RequestType
   {
      [DataMember] public String Message_Type
      {
         get { return mMessage_Type; }
         set { mMessage_Type = value; }
      }
      private string mMessage_Type = "EVR";
      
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
      
      [DataMember] public String F_ID
      {
         get { return mF_ID; }
         set { mF_ID = value; }
      }
      private string mF_ID = "";
      
      [DataMember] public String Event_Time
      {
         get { return mEvent_Time; }
         set { mEvent_Time = value; }
      }
      private string mEvent_Time = "";
      
      /// <summary>
      /// Yields 3 when both lists have entries, 1 when only upUIs does, 2 when only aUIs does, and
      /// 0 otherwise. For example, both lists null gives 0, and the member is still written as 0.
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
         // The setter does nothing, so a UI_Type value in the JSON input never replaces the
         // computed one.
         set { }
      }
      
      [DataMember(EmitDefaultValue = false)] public List < String > upUIs
      {
         get { return mupUIs; }
         set { mupUIs = value; }
      }
      /// <summary>
      /// The lists stay out of the JSON until assigned. Null is treated as empty when UI_Type is
      /// computed.
      /// </summary>
      private List < string > mupUIs = null;
      
      [DataMember(EmitDefaultValue = false)] public List < string > aUIs
      {
         get { return maUIs; }
         set { maUIs = value; }
      }
      private List < string > maUIs = null;
      
      [DataMember(EmitDefaultValue = false)] public String Delivery_comment
      {
         get { return mDelivery_comment; }
         set { mDelivery_comment = value; }
      }
      /// <summary>
      /// Written only when not null.
      /// </summary>
      private string mDelivery_comment = null;

      [DataMember] public String Message_Time_Long
      {
         get { return mMessage_Time_Long; }
         set { mMessage_Time_Long = value; }
      }
      private string mMessage_Time_Long = "";

    }// End class EVR_RequestType
}// End namespace CalvaFen
