/*
 * Holds the fields of one EUD request as a JSON data contract: identifiers, F_ID, an event time, a
 * single aUI string and an optional comment. Every property just reads or writes its backing
 * field, and only the comment is dropped from the output while null. A fresh object starts with
 * Message_Type "EUD".
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

//##############################################################################
// Define JSON interface for EUD_REQUEST
//##############################################################################
namespace CalvaFen
{
   [DataContract]
   public class EUD_RequestType
   {
      
      [DataMember] public String Message_Type
      {
         get { return mMessage_Type; }
         set { mMessage_Type = value; }
      }
      private string mMessage_Type = "EUD";
      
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
      
      [DataMember] public String aUI
      {
         get { return maUI; }
         set { maUI = value; }
      }
      /// <summary>
      /// A single string rather than a list, with no UI_Type derived from it. It is always written
      /// and appears as "" when unset.
      /// </summary>
      private string maUI = "";
      
      [DataMember(EmitDefaultValue = false)] public String disaUI_comment
      {
         get { return mdisaUI_comment; }
         set { mdisaUI_comment = value; }
      }
      /// <summary>
      /// The null default with EmitDefaultValue = false leaves the key out until a comment is
      /// assigned.
      /// </summary>
      private string mdisaUI_comment = null;

      [DataMember] public String Message_Time_Long
      {
         get { return mMessage_Time_Long; }
         set { mMessage_Time_Long = value; }
      }
      /// <summary>
      /// Always written. It is an empty string on a fresh object.
      /// </summary>
      private string mMessage_Time_Long = "";

    }// End class EUD_RequestType
}// End namespace CalvaFen
