/*
 * Holds the fields of one ERP request as a JSON data contract: identifiers, F_ID, an event time, a
 * Product_Return flag, the UI lists and an optional comment. UI_Type is derived from upUIs and
 * aUIs on every read and cannot be set. Members marked EmitDefaultValue = false disappear from the
 * output while null. A fresh object starts with Message_Type "ERP".
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

//##############################################################################
// Define JSON interface for ERP_REQUEST
//##############################################################################
namespace CalvaFen
{
   [DataContract]
   public class ERP_RequestType
   {
      [DataMember] public String Message_Type
      {
         get { return mMessage_Type; }
         set { mMessage_Type = value; }
      }
      private string mMessage_Type = "ERP";
      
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
      /// A plain Int32 DataMember, so it is always written, including as 0 when never set.
      /// </summary>
      [DataMember] public Int32 Product_Return
      {
         get { return mProduct_Return; }
         set { mProduct_Return = value; }
      }
      private Int32 mProduct_Return = 0;
      
      /// <summary>
      /// Yields 3 if both lists have entries, 1 if only upUIs does, 2 if only aUIs does, and 0 when
      /// both are null or empty. For example, two entries in aUIs and an empty upUIs give 2.
      /// </summary>
      [DataMember] public Int32 UI_Type
      {
         get
         {
            Int32 uiType = 0;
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
         // Writing UI_Type, including during deserialization, has no effect, because the getter
         // always recomputes the value.
         set { }
      }
      
      [DataMember(EmitDefaultValue = false)] public List < String > upUIs
      {
         get { return mupUIs; }
         set { mupUIs = value; }
      }
      /// <summary>
      /// The UI lists start as null and are omitted from the JSON until assigned. UI_Type then
      /// reads 0.
      /// </summary>
      private List < string > mupUIs = null;
      
      [DataMember(EmitDefaultValue = false)] public List < string > aUIs
      {
         get { return maUIs; }
         set { maUIs = value; }
      }
      private List < string > maUIs = null;
      
      [DataMember(EmitDefaultValue = false)] public String Arrival_comment
      {
         get { return mArrival_comment; }
         set { mArrival_comment = value; }
      }
      /// <summary>
      /// Left out of the JSON while null. Any string, even an empty one, is written.
      /// </summary>
      private string mArrival_comment = null;
      
      [DataMember] public String Message_Time_Long
      {
         get { return mMessage_Time_Long; }
         set { mMessage_Time_Long = value; }
      }
      private string mMessage_Time_Long = "";

    }// End class ERP_RequestType
}// End namespace CalvaFen
