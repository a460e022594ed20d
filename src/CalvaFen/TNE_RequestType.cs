/*
 * Holds the fields of a TNE request for a DataContract serializer, with Message_Type preset to
 * "TNE" for new instances.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CalvaFen
{
  [DataContract]
  public class TNE_RequestType
  {
    private string mMessage_Type = "TNE";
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

    /// <summary>
    /// Starts as an empty string, which EmitDefaultValue=false does not suppress, so TAX_N and
    /// EO_ID are written as empty unless set to null. F_ID starts null and is omitted until
    /// assigned.
    /// </summary>
    private string mTAX_N = "";
    [DataMember(EmitDefaultValue = false)]
    public string TAX_N
    {
      get { return mTAX_N; }
      set { mTAX_N = value; }
    }

    private string mEO_ID = "";
    [DataMember(EmitDefaultValue = false)]
    public string EO_ID
    {
      get { return mEO_ID; }
      set { mEO_ID = value; }
    }

    private string mF_ID = null;
    [DataMember(EmitDefaultValue = false)]
    public string F_ID
    {
      get { return mF_ID; }
      set { mF_ID = value; }
    }
  }


}
