/*
 * Holds the fields of one ETL request as a JSON data contract: identifiers, destination fields,
 * transport mode, vehicle and container fields, EMCS fields, the UI lists and an optional comment.
 * Int32 members are always serialized, even when 0. The optional strings and the lists start as
 * null and are omitted until assigned. UI_Type is recomputed from upUIs and aUIs on every read. A
 * fresh object starts with Message_Type "ETL".
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

//##############################################################################
// Define JSON interface for ETL request
//##############################################################################
namespace CalvaFen
{
   [DataContract]
   public class ETL_RequestType
   {
      [DataMember] public String Message_Type
      {
         get { return mMessage_Type; }
         set { mMessage_Type = value; }
      }
      private string mMessage_Type = "ETL";
      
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
      
      /// <summary>
      /// Always written. Its partners Destination_ID2 and Destination_ID3 are strings that are left
      /// out while null.
      /// </summary>
      [DataMember] public Int32 Destination_ID1
      {
         get { return mDestination_ID1; }
         set { mDestination_ID1 = value; }
      }
      private Int32 mDestination_ID1 = 0;
      
      [DataMember(EmitDefaultValue = false)] public String Destination_ID2
      {
         get { return mDestination_ID2; }
         set { mDestination_ID2 = value; }
      }
      /// <summary>
      /// Destination_ID2 and Destination_ID3 default to null with EmitDefaultValue = false, so
      /// their keys are absent until a value is set.
      /// </summary>
      private string mDestination_ID2 = null;
      
      [DataMember(EmitDefaultValue = false)] public String Destination_ID3
      {
         get { return mDestination_ID3; }
         set { mDestination_ID3 = value; }
      }
      private string mDestination_ID3 = null;

      
      [DataMember] public Int32 Transport_mode
      {
         get { return mTransport_mode; }
         set { mTransport_mode = value; }
      }
      private Int32 mTransport_mode = 0;
      
      [DataMember] public String Transport_vehicle
      {
         get { return mTransport_vehicle; }
         set { mTransport_vehicle = value; }
      }
      /// <summary>
      /// Unlike the null-default members, this field and Transport_cont2 start as "" and are always
      /// written, so an unset value appears as an empty string.
      /// </summary>
      private string mTransport_vehicle = "";
      
      [DataMember] public Int32 Transport_cont1
      {
         get { return mTransport_cont1; }
         set { mTransport_cont1 = value; }
      }
      private Int32 mTransport_cont1 = 0;
      
      [DataMember] public String Transport_cont2
      {
         get { return mTransport_cont2; }
         set { mTransport_cont2 = value; }
      }
      private string mTransport_cont2 = "";
      
      [DataMember] public Int32 EMCS
      {
         get { return mEMCS; }
         set { mEMCS = value; }
      }
      private Int32 mEMCS = 0;
      
      [DataMember(EmitDefaultValue = false)] public String EMCS_ARC
      {
         get { return mEMCS_ARC; }
         set { mEMCS_ARC = value; }
      }
      /// <summary>
      /// Omitted from the JSON while null. Setting EMCS does not fill or clear this field; each one
      /// is set on its own.
      /// </summary>
      private string mEMCS_ARC = null;

      /// <summary>
      /// Returns 3 when both lists have entries, 1 for upUIs only, 2 for aUIs only, and 0
      /// otherwise, with null counted as empty. For example, upUIs = ["a"] and aUIs = ["b"] give 3.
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
         // The empty setter exists only so the member can be read in. Incoming values are dropped.
         set { }
      }
      
      [DataMember(EmitDefaultValue = false)] public List < String > upUIs
      {
         get { return mupUIs; }
         set { mupUIs = value; }
      }
      /// <summary>
      /// A null list keeps its key out of the JSON, while an assigned empty list is written as []
      /// and still gives UI_Type 0.
      /// </summary>
      private List < string > mupUIs = null;
      
      [DataMember(EmitDefaultValue = false)] public List < string > aUIs
      {
         get { return maUIs; }
         set { maUIs = value; }
      }
      private List < string > maUIs = null;
      
      [DataMember(EmitDefaultValue = false)] public String Transloading_comment
      {
         get { return mTransloading_comment; }
         set { mTransloading_comment = value; }
      }
      /// <summary>
      /// Left out of the output while null.
      /// </summary>
      private string mTransloading_comment = null;

      [DataMember] public String Message_Time_Long
      {
         get { return mMessage_Time_Long; }
         set { mMessage_Time_Long = value; }
      }
      /// <summary>
      /// Always serialized. It is "" on a fresh object and null after deserializing input that
      /// lacks it.
      /// </summary>
      private string mMessage_Time_Long = "";

    }// End class ETL_RequestType
}// End namespace CalvaFen
