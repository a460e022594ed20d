/*
 * Describes the TNE reply: a status, an error array, echoed request identifiers and an optional
 * list of facility address records, all marked for DataContract serialization. Request, Response,
 * Exception and ExceptionMessage carry no DataMember attribute, so they stay out of the serialized
 * form and only hold data in the process.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CalvaFen
{
  /// <summary>
  /// One facility address record in Facility_List. Its six string members are auto-properties with
  /// no defaults, so each reads and serializes as null until set.
  /// </summary>
  [DataContract]
  public class FacilityList
  {
    [DataMember]
    public string F_ID
    {
      get;
      set;
    }

    [DataMember]
    public string F_Address
    {
      get;
      set;
    }

    [DataMember]
    public string F_StreetNumber
    {
      get;
      set;
    }

    [DataMember]
    public string F_StreetFraction
    {
      get;
      set;
    }

    [DataMember]
    public string F_PostalCode
    {
      get;
      set;
    }

    [DataMember]
    public string F_City
    {
      get;
      set;
    }
  }

  [DataContract]
  public class TNE_ResponseType
  {
    private string mStatus = "";
    [DataMember]
    public string Status
    {
      get { return mStatus; }
      set { mStatus = value; }
    }

    /// <summary>
    /// Starts as an empty array, so a fresh response reports zero errors rather than null.
    /// </summary>
    private Request_Errors[] mErrors = new Request_Errors[] { };
    [DataMember]
    public Request_Errors[] Errors
    {
      get { return mErrors; }
      set { mErrors = value; }
    }

    private string mCode = "";
    [DataMember]
    public string Code
    {
      get { return mCode; }
      set { mCode = value; }
    }

    private string mTax_N = "";
    [DataMember]
    public string Tax_N
    {
      get { return mTax_N; }
      set { mTax_N = value; }
    }

    private string mReq_EO_ID = "";
    [DataMember]
    public string Req_EO_ID
    {
      get { return mReq_EO_ID; }
      set { mReq_EO_ID = value; }
    }

    /// <summary>
    /// The backing store is a private auto-property with no initializer, so F_ID and Facility_List
    /// below read null until assigned. Because they use plain DataMember, they are written as null
    /// rather than omitted.
    /// </summary>
    private string mF_ID { get; set; }
    [DataMember]
    public string F_ID
    {
      get { return mF_ID; }
      set { mF_ID = value; }
    }

    private FacilityList[] mFacility_List { get; set; }
    [DataMember]
    public FacilityList[] Facility_List
    {
      get { return mFacility_List; }
      set { mFacility_List = value; }
    }

    private string mRequest = "";
    public string Request
    {
      get { return mRequest; }
      set { mRequest = value; }
    }

    private string mResponse = "";
    public string Response
    {
      get { return mResponse; }
      set { mResponse = value; }
    }

    private bool mException = false;
    public bool Exception
    {
      get { return mException; }
      set { mException = value; }
    }

    private string mExceptionMessage = "";
    public string ExceptionMessage
    {
      get { return mExceptionMessage; }
      set { mExceptionMessage = value; }
    }
  }


}
