/*
 * Defines three message shapes, two EDP variants and one EDX, as plain property bags marked for a
 * DataContract serializer. Each class presets its Message_Type in a field initializer and computes
 * UI_Type from its two UI lists on every read, so the serialized code reflects the lists' contents
 * at that moment. The v1 class leaves most optional members null, and with EmitDefaultValue=false
 * they drop out of the output. The v2 and EDX classes start most members as empty strings, arrays
 * or lists, so those members are written even when unset. Instances share no state and need no
 * particular call order.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CalvaFen
{
  /// <summary>
  /// EDP request whose optional strings, arrays and lists default to null and are left out of the
  /// serialized form until set. Int flags such as EMCS, SAAD and Exp_Declaration use plain
  /// DataMember, so they are always written, including 0.
  /// </summary>
  [DataContract]
  public class EDP_RequestType_v1
  {

    /// <summary>
    /// Preset to "EDP" for instances created with new; otherwise an ordinary read-write member.
    /// </summary>
    private string mMessage_Type = "EDP";
    [DataMember]
    public string Message_Type
    {
      get { return mMessage_Type; }
      set { mMessage_Type = value; }
    }
    private string mCode = "";
    [DataMember]
    public string Code
    {
      get { return mCode; }
      set { mCode = value; }
    }
    private string mEO_ID = "";
    [DataMember]
    public string EO_ID
    {
      get { return mEO_ID; }
      set { mEO_ID = value; }
    }
    private string mEvent_Time = "";
    [DataMember]
    public string Event_Time
    {
      get { return mEvent_Time; }
      set { mEvent_Time = value; }
    }
    private string mMessage_Time_Long = "";
    [DataMember]
    public string Message_Time_Long
    {
      get { return mMessage_Time_Long; }
      set { mMessage_Time_Long = value; }
    }
    private string mF_ID = "";
    [DataMember]
    public string F_ID
    {
      get { return mF_ID; }
      set { mF_ID = value; }
    }
    /// <summary>
    /// Written even when 0, because plain DataMember emits default values; the string and array
    /// destinations below are omitted while null.
    /// </summary>
    private int mDestination_ID1 = 0;
    [DataMember]
    public int Destination_ID1
    {
      get { return mDestination_ID1; }
      set { mDestination_ID1 = value; }
    }
    private string mDestination_ID2 = null;
    /// <summary>
    /// EmitDefaultValue=false drops this member from the output while it is null.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public string Destination_ID2
    {
      get { return mDestination_ID2; }
      set { mDestination_ID2 = value; }
    }
    private string[] mDestination_ID3 = null;
    [DataMember(EmitDefaultValue = false)]
    public string[] Destination_ID3
    {
      get { return mDestination_ID3; }
      set { mDestination_ID3 = value; }
    }
    private string[] mDestination_ID4 = null;
    [DataMember(EmitDefaultValue = false)]
    public string[] Destination_ID4
    {
      get { return mDestination_ID4; }
      set { mDestination_ID4 = value; }
    }
    private string mDestination_ID5 = null;
    [DataMember(EmitDefaultValue = false)]
    public string Destination_ID5
    {
      get { return mDestination_ID5; }
      set { mDestination_ID5 = value; }
    }
    private int mTransport_mode = 0;
    [DataMember]
    public int Transport_mode
    {
      get { return mTransport_mode; }
      set { mTransport_mode = value; }
    }
    private string mTransport_vehicle = "";
    [DataMember]
    public string Transport_vehicle
    {
      get { return mTransport_vehicle; }
      set { mTransport_vehicle = value; }
    }
    private int mTransport_cont1 = 0;
    [DataMember]
    public int Transport_cont1
    {
      get { return mTransport_cont1; }
      set { mTransport_cont1 = value; }
    }
    private string mTransport_cont2 = null;
    [DataMember(EmitDefaultValue = false)]
    public string Transport_cont2
    {
      get { return mTransport_cont2; }
      set { mTransport_cont2 = value; }
    }
    private int mTransport_s1 = 0;
    [DataMember]
    public int Transport_s1
    {
      get { return mTransport_s1; }
      set { mTransport_s1 = value; }
    }
    /// <summary>
    /// Unlike the other optional strings in this class, this one starts as an empty string rather
    /// than null, so EmitDefaultValue=false does not suppress it: an unset Transport_s2 is written
    /// as empty unless a caller sets it to null.
    /// </summary>
    private string mTransport_s2 = "";
    [DataMember(EmitDefaultValue = false)]
    public string Transport_s2
    {
      get { return mTransport_s2; }
      set { mTransport_s2 = value; }
    }
    private int mEMCS = 0;
    [DataMember]
    public int EMCS
    {
      get { return mEMCS; }
      set { mEMCS = value; }
    }
    private string mEMCS_ARC = null;
    [DataMember(EmitDefaultValue = false)]
    public string EMCS_ARC
    {
      // Maps an empty string to null so that EmitDefaultValue=false omits the member. For example,
      // after EMCS_ARC = "" the getter yields null and nothing is written; any non-empty value
      // passes through unchanged.
      get
      {
        if (string.IsNullOrEmpty(mEMCS_ARC))
        {
          return null;
        }
        else return mEMCS_ARC;
      }      
      set
      {
        mEMCS_ARC = value;
      }
    }
    private int mSAAD = 0;
    [DataMember]
    public int SAAD
    {
      get { return mSAAD; }
      set { mSAAD = value; }
    }
    private string mSAAD_number = null;
    [DataMember(EmitDefaultValue = false)]
    public string SAAD_number
    {
      get { return mSAAD_number; }
      set { mSAAD_number = value; }
    }
    private int mExp_Declaration = 0;
    [DataMember]
    public int Exp_Declaration
    {
      get { return mExp_Declaration; }
      set { mExp_Declaration = value; }
    }
    private string mExp_DeclarationNumber = null;
    [DataMember(EmitDefaultValue = false)]
    public string Exp_DeclarationNumber
    {
      get { return mExp_DeclarationNumber; }
      set { mExp_DeclarationNumber = value; }
    }
    /// <summary>
    /// Derived code for which UI lists hold entries: 0 for neither, 1 when only upUIs has items, 2
    /// when only aUIs has items, 3 when both do. A null list counts as empty.
    /// </summary>
    [DataMember]
    public int UI_Type
    {
      get
      {
        int t = 0;
        // Both lists exist, so their counts are compared directly; for example, upUIs with 2 codes
        // and an empty aUIs gives 1.
        if (mupUIs != null && maUIs != null)
        {
          if (mupUIs.Count > 0 && maUIs.Count > 0)
          {
            t = 3;
          }
          else if (mupUIs.Count > 0)
          {
            t = 1;
          }
          else if (maUIs.Count > 0)
          {
            t = 2;
          }
          return t;
        }
        else
        {
          // At least one list is null here, so only the non-null one, if any, can raise t; with
          // both null the result stays 0.
          if (mupUIs != null)
          {
            if (mupUIs.Count > 0)
            {
              t = 1;
            }
          }
          else if (maUIs != null)
          {
            if (maUIs.Count > 0)
            {
              t = 2;
            }
          }
          return t;
        }
      }
      // Discards any assigned or deserialized value, so the getter is the only source of UI_Type
      // and incoming data cannot contradict the lists.
      set
      {
      }
    }
    /// <summary>
    /// Null by default, so the list is left out of the output until a caller assigns one. The
    /// getter returns the stored list itself, so items added through it change UI_Type.
    /// </summary>
    private List<string> mupUIs = null;
    [DataMember(EmitDefaultValue = false)]
    public List<string> upUIs
    {
      get { return mupUIs; }
      set { mupUIs = value; }
    }
    private List<string> maUIs = null;
    [DataMember(EmitDefaultValue = false)]
    public List<string> aUIs
    {
      get { return maUIs; }
      set { maUIs = value; }
    }
    /// <summary>
    /// Omitted from the output while null.
    /// </summary>
    private string mDispatch_comment = null;
    [DataMember(EmitDefaultValue = false)]
    public string Dispatch_comment
    {
      get { return mDispatch_comment; }
      set { mDispatch_comment = value; }
    }
  }
  /// <summary>
  /// Second EDP shape, adding Destination_ID6 to Destination_ID8. Most string, array and list
  /// members start empty and use plain DataMember, so they appear as empty values when unset.
  /// Transport_cont2, Transport_s2, EMCS_ARC and Dispatch_comment still start null and are omitted
  /// until set.
  /// </summary>
  [DataContract]
  public class EDP_RequestType_v2
  {

    private string mMessage_Type = "EDP";
    [DataMember]
    public string Message_Type
    {
      get { return mMessage_Type; }
      set { mMessage_Type = value; }
    }
    private string mCode = "";
    [DataMember]
    public string Code
    {
      get { return mCode; }
      set { mCode = value; }
    }
    private string mEO_ID = "";
    [DataMember]
    public string EO_ID
    {
      get { return mEO_ID; }
      set { mEO_ID = value; }
    }
    private string mEvent_Time = "";
    [DataMember]
    public string Event_Time
    {
      get { return mEvent_Time; }
      set { mEvent_Time = value; }
    }
    private string mMessage_Time_Long = "";
    [DataMember]
    public string Message_Time_Long
    {
      get { return mMessage_Time_Long; }
      set { mMessage_Time_Long = value; }
    }
    private string mF_ID = "";
    [DataMember]
    public string F_ID
    {
      get { return mF_ID; }
      set { mF_ID = value; }
    }
    private int mDestination_ID1 = 0;
    [DataMember]
    public int Destination_ID1
    {
      get { return mDestination_ID1; }
      set { mDestination_ID1 = value; }
    }
    private string mDestination_ID2 = "";
    [DataMember]
    public string Destination_ID2
    {
      get { return mDestination_ID2; }
      set { mDestination_ID2 = value; }
    }
    /// <summary>
    /// Starts as an empty array, so the member is written as an empty collection instead of being
    /// skipped. Assigning null would write a null entry, since this DataMember keeps default
    /// values.
    /// </summary>
    private string[] mDestination_ID3 = new string[] {};
    [DataMember]
    public string[] Destination_ID3
    {
      get { return mDestination_ID3; }
      set { mDestination_ID3 = value; }
    }
    private string[] mDestination_ID4 = new string[] { };
    [DataMember]
    public string[] Destination_ID4
    {
      get { return mDestination_ID4; }
      set { mDestination_ID4 = value; }
    }
    private string mDestination_ID5 = "";
    [DataMember]
    public string Destination_ID5
    {
      get { return mDestination_ID5; }
      set { mDestination_ID5 = value; }
    }
    private string mDestination_ID6 = "";
    [DataMember]
    public string Destination_ID6
    {
      get { return mDestination_ID6; }
      set { mDestination_ID6 = value; }
    }
    private string mDestination_ID7 = "";
    [DataMember]
    public string Destination_ID7
    {
      get { return mDestination_ID7; }
      set { mDestination_ID7 = value; }
    }
    private string mDestination_ID8 = "";
    [DataMember]
    public string Destination_ID8
    {
      get { return mDestination_ID8; }
      set { mDestination_ID8 = value; }
    }
    private int mTransport_mode = 0;
    [DataMember]
    public int Transport_mode
    {
      get { return mTransport_mode; }
      set { mTransport_mode = value; }
    }
    private string mTransport_vehicle = "";
    [DataMember]
    public string Transport_vehicle
    {
      get { return mTransport_vehicle; }
      set { mTransport_vehicle = value; }
    }
    private int mTransport_cont1 = 0;
    [DataMember]
    public int Transport_cont1
    {
      get { return mTransport_cont1; }
      set { mTransport_cont1 = value; }
    }
    private string mTransport_cont2 = null;
    [DataMember(EmitDefaultValue = false)]
    public string Transport_cont2
    {
      get { return mTransport_cont2; }
      set { mTransport_cont2 = value; }
    }
    private int mTransport_s1 = 0;
    [DataMember]
    public int Transport_s1
    {
      get { return mTransport_s1; }
      set { mTransport_s1 = value; }
    }
    private string mTransport_s2 = null;
    [DataMember(EmitDefaultValue = false)]
    public string Transport_s2
    {
      get { return mTransport_s2; }
      set { mTransport_s2 = value; }
    }
    private int mEMCS = 0;
    [DataMember]
    public int EMCS
    {
      get { return mEMCS; }
      set { mEMCS = value; }
    }
    private string mEMCS_ARC = null;
    [DataMember(EmitDefaultValue = false)]
    public string EMCS_ARC
    {
      // No empty-to-null mapping here, unlike v1: an empty string is serialized as empty, and only
      // null is omitted.
      get { return mEMCS_ARC; }
      set { mEMCS_ARC = value; }
    }
    private int mSAAD = 0;
    [DataMember]
    public int SAAD
    {
      get { return mSAAD; }
      set { mSAAD = value; }
    }
    private string mSAAD_number = "";
    [DataMember]
    public string SAAD_number
    {
      get { return mSAAD_number; }
      set { mSAAD_number = value; }
    }
    private int mExp_Declaration = 0;
    [DataMember]
    public int Exp_Declaration
    {
      get { return mExp_Declaration; }
      set { mExp_Declaration = value; }
    }
    private string mExp_DeclarationNumber = "";
    [DataMember]
    public string Exp_DeclarationNumber
    {
      get { return mExp_DeclarationNumber; }
      set { mExp_DeclarationNumber = value; }
    }
    /// <summary>
    /// Same derivation as in v1. Both lists start non-null in this class, so the first branch
    /// handles the usual case; the null branch only matters after a caller assigns null to a list.
    /// </summary>
    [DataMember]
    public int UI_Type
    {
      get
      {
        int t = 0;
        if (mupUIs != null && maUIs != null)
        {
          if (mupUIs.Count > 0 && maUIs.Count > 0)
          {
            t = 3;
          }
          else if (mupUIs.Count > 0)
          {
            t = 1;
          }
          else if (maUIs.Count > 0)
          {
            t = 2;
          }
          return t;
        }
        else
        {
          if (mupUIs != null)
          {
            if (mupUIs.Count > 0)
            {
              t = 1;
            }
          }
          else if (maUIs != null)
          {
            if (maUIs.Count > 0)
            {
              t = 2;
            }
          }
          return t;
        }
      }
      set
      {
      }
    }
    /// <summary>
    /// Created empty, so UI_Type reads 0 on a fresh instance and the list is serialized as empty.
    /// Callers can add to it directly through the getter.
    /// </summary>
    private List<string> mupUIs = new List<string>();
    [DataMember]
    public List<string> upUIs
    {
      get { return mupUIs; }
      set { mupUIs = value; }
    }
    private List<string> maUIs = new List<string>();
    [DataMember]
    public List<string> aUIs
    {
      get { return maUIs; }
      set { maUIs = value; }
    }
    private string mDispatch_comment = null;
    [DataMember(EmitDefaultValue = false)]
    public string Dispatch_comment
    {
      get { return mDispatch_comment; }
      set { mDispatch_comment = value; }
    }
  }
  /// <summary>
  /// EDX request with the same header, transport and UI-list layout as the EDP v2 shape. Its
  /// destinations are Destination_1 to Destination_5, the first an int and the rest strings. It has
  /// no Transport_s members and no EMCS, SAAD or export-declaration members.
  /// </summary>
  [DataContract]
  public class EDX_RequestType_v2
  {

    /// <summary>
    /// Preset to "EDX" for new instances, which tells this shape apart from the EDP ones that share
    /// most member names.
    /// </summary>
    private string mMessage_Type = "EDX";
    [DataMember]
    public string Message_Type
    {
      get { return mMessage_Type; }
      set { mMessage_Type = value; }
    }
    private string mCode = "";
    [DataMember]
    public string Code
    {
      get { return mCode; }
      set { mCode = value; }
    }
    private string mEO_ID = "";
    [DataMember]
    public string EO_ID
    {
      get { return mEO_ID; }
      set { mEO_ID = value; }
    }
    private string mEvent_Time = "";
    [DataMember]
    public string Event_Time
    {
      get { return mEvent_Time; }
      set { mEvent_Time = value; }
    }
    private string mMessage_Time_Long = "";
    [DataMember]
    public string Message_Time_Long
    {
      get { return mMessage_Time_Long; }
      set { mMessage_Time_Long = value; }
    }
    private string mF_ID = "";
    [DataMember]
    public string F_ID
    {
      get { return mF_ID; }
      set { mF_ID = value; }
    }
    private int mDestination_1 = 0;
    [DataMember]
    public int Destination_1
    {
      get { return mDestination_1; }
      set { mDestination_1 = value; }
    }
    private string mDestination_2 = "";
    [DataMember]
    public string Destination_2
    {
      get { return mDestination_2; }
      set { mDestination_2 = value; }
    }
    private string mDestination_3 = "";
    [DataMember]
    public string Destination_3
    {
      get { return mDestination_3; }
      set { mDestination_3 = value; }
    }
    private string mDestination_4 = "";
    [DataMember]
    public string Destination_4
    {
      get { return mDestination_4; }
      set { mDestination_4 = value; }
    }
    private string mDestination_5 = "";
    [DataMember]
    public string Destination_5
    {
      get { return mDestination_5; }
      set { mDestination_5 = value; }
    }
    private int mTransport_mode = 0;
    [DataMember]
    public int Transport_mode
    {
      get { return mTransport_mode; }
      set { mTransport_mode = value; }
    }
    private string mTransport_vehicle = "";
    [DataMember]
    public string Transport_vehicle
    {
      get { return mTransport_vehicle; }
      set { mTransport_vehicle = value; }
    }
    private int mTransport_cont1 = 0;
    [DataMember]
    public int Transport_cont1
    {
      get { return mTransport_cont1; }
      set { mTransport_cont1 = value; }
    }
    private string mTransport_cont2 = null;
    [DataMember(EmitDefaultValue = false)]
    public string Transport_cont2
    {
      get { return mTransport_cont2; }
      set { mTransport_cont2 = value; }
    }

    /// <summary>
    /// Computed as in the EDP classes, giving 0, 1, 2 or 3 from which of upUIs and aUIs hold
    /// entries; the setter ignores input.
    /// </summary>
    [DataMember]
    public int UI_Type
    {
      get
      {
        int t = 0;
        if (mupUIs != null && maUIs != null)
        {
          if (mupUIs.Count > 0 && maUIs.Count > 0)
          {
            t = 3;
          }
          else if (mupUIs.Count > 0)
          {
            t = 1;
          }
          else if (maUIs.Count > 0)
          {
            t = 2;
          }
          return t;
        }
        else
        {
          if (mupUIs != null)
          {
            if (mupUIs.Count > 0)
            {
              t = 1;
            }
          }
          else if (maUIs != null)
          {
            if (maUIs.Count > 0)
            {
              t = 2;
            }
          }
          return t;
        }
      }
      set
      {
      }
    }
    private List<string> mupUIs = new List<string>();
    [DataMember]
    public List<string> upUIs
    {
      get { return mupUIs; }
      set { mupUIs = value; }
    }
    private List<string> maUIs = new List<string>();
    [DataMember]
    public List<string> aUIs
    {
      get { return maUIs; }
      set { maUIs = value; }
    }
    /// <summary>
    /// Serialized under the name S_Dispatch_comment rather than Dispatch_comment, and omitted while
    /// null.
    /// </summary>
    private string mS_Dispatch_comment = null;
    [DataMember(EmitDefaultValue = false)]
    public string S_Dispatch_comment
    {
      get { return mS_Dispatch_comment; }
      set { mS_Dispatch_comment = value; }
    }
  }
}
