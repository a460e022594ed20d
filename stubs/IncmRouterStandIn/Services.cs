// INCM and router stand-in (not the real services): tokens, INCM's ID issuer and the
// router, kept in memory. Answers carry no null values.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace IncmRouterStandIn;

public sealed class Tokens(int lifetime)
{
    private readonly Dictionary<string, (string Realm, DateTime Expires)> issued = new();
    public int Lifetime { get; } = lifetime;

    public string Issue(string realm)
    {
        string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        lock (issued) issued[token] = (realm, DateTime.UtcNow.AddSeconds(Lifetime));
        return token;
    }

    public bool Valid(string realm, string token)
    {
        lock (issued) return issued.TryGetValue(token, out var t) && t.Realm == realm && t.Expires > DateTime.UtcNow;
    }
}

public static class Answer
{
    public static IResult Ok(JsonObject body)
    {
        body["Status"] = "202";
        return Results.Json(body, statusCode: 202);
    }

    public static IResult Error(string code, string errorCode, string description, int status = 400) =>
        Results.Json(new JsonObject
        {
            ["Status"] = status.ToString(),
            ["Code"] = code,
            ["Errors"] = new JsonArray(new JsonObject { ["Error_Code"] = errorCode, ["Error_Descr"] = description }),
        }, statusCode: status);

    public static string Text(JsonObject m, string field) => m[field] is JsonValue v ? v.ToString() : "";

    public static List<string> List(JsonObject m, string field) =>
        m[field] is JsonArray a ? a.Where(x => x != null).Select(x => x.ToString()).ToList() : new List<string>();

    // The first mandatory field that is missing or empty; "a|b" is satisfied by either.
    public static string Missing(JsonObject m, params string[] fields) =>
        fields.FirstOrDefault(f => f.Split('|').All(x => Text(m, x).Length == 0 && List(m, x).Count == 0));
}

public sealed class Incm(int uiCredit)
{
    private sealed class Operator { public string EoId, EoCode, TaxN; public JsonObject Data; public bool Active = true; }
    private sealed class Facility { public string FId, EoId; public JsonObject Data; public bool Active = true; }
    private sealed class UiRequest { public string EoId; public List<string> Codes; }

    private static readonly HashSet<string> Retrievals = new() { "retrieve-id-code", "retrieve-eo-facility-list", "retrieve-ui" };
    private readonly Dictionary<string, Operator> operators = new();
    private readonly Dictionary<string, Facility> facilities = new();
    private readonly Dictionary<string, UiRequest> uiRequests = new();
    private readonly HashSet<string> codes = new(), recalled = new(), deactivated = new();
    private int serial, credit = uiCredit;

    public IResult Handle(string path, JsonObject m)
    {
        lock (this)
        {
            string code = Answer.Text(m, "Code");
            string operation = path.Replace("id-issuer/services/", "");
            bool retrieval = Retrievals.Contains(operation.Split('/').Last());
            if (!retrieval)
            {
                if (code.Length == 0) return Answer.Error(code, "CODE_MISSING", "Code is mandatory");
                if (codes.Contains(code)) return Answer.Error("CODE_NOT_UNIQUE", "CODE_NOT_UNIQUE", "Code " + code + " was already used", 403);
            }
            IResult result = operation switch
            {
                "economic-operator/id-code-issuer" => RegisterOperator(code, m),
                "economic-operator/retrieve-id-code" => RetrieveOperator(code, m),
                "economic-operator/id-information-correction" => CorrectOperator(code, m),
                "economic-operator/id-information-deregistration" => DeregisterOperator(code, m),
                "economic-operator/retrieve-eo-facility-list" => FacilityList(code, m),
                "facility/id-code-issuer" => RegisterFacility(code, m),
                "facility/id-information-correction" => ChangeFacility(code, m, true),
                "facility/id-information-deregistration" => ChangeFacility(code, m, false),
                "unique-identifier/aggregated-level-ui-issuer" => IssueUis(code, m),
                "unique-identifier/retrieve-ui" => RetrieveUis(code, m),
                "unique-identifier/ui-deactivation" => Deactivate(code, m),
                "unique-identifier/ui-recall" => Recall(code, m),
                _ => Results.NotFound(),
            };
            if (result is IStatusCodeHttpResult { StatusCode: 202 } && !retrieval) codes.Add(code);
            return result;
        }
    }

    private static IResult MissingField(string code, string field) => Answer.Error(code, "MANDATORY_FIELD_MISSING", field + " is mandatory");

    private bool FindOperator(JsonObject m, out Operator eo) =>
        operators.TryGetValue(Answer.Text(m, "EO_ID"), out eo) && eo.Active;

    private IResult RegisterOperator(string code, JsonObject m)
    {
        string missing = Answer.Missing(m, "EO_Name1", "EO_Address", "EO_CountryReg", "EO_Email", "EO_Profile");
        if (missing != null) return MissingField(code, missing);
        int n = ++serial;
        var eo = new Operator { EoId = $"EOPT{n:D8}", EoCode = $"{n:D8}", TaxN = Answer.Text(m, "TAX_N"), Data = m };
        operators[eo.EoId] = eo;
        return Answer.Ok(new JsonObject { ["Code"] = code, ["Req_Status"] = "RECEIVED" });
    }

    private IResult RetrieveOperator(string code, JsonObject m)
    {
        string taxN = Answer.Text(m, "TAX_N");
        Operator eo = operators.Values.LastOrDefault(o => o.Active && taxN.Length > 0 && o.TaxN == taxN);
        if (eo == null) return Answer.Error(code, "EO_NOT_FOUND", "No economic operator with TAX_N " + taxN);
        return Answer.Ok(new JsonObject { ["Code"] = code, ["EO_ID"] = eo.EoId, ["EO_CODE"] = eo.EoCode, ["TAX_N"] = taxN, ["Req_Status"] = "CONCLUDED" });
    }

    private IResult CorrectOperator(string code, JsonObject m)
    {
        string missing = Answer.Missing(m, "EO_ID", "EO_Name1", "EO_Address|EO_StreetName", "EO_CountryReg", "EO_Email");
        if (missing != null) return MissingField(code, missing);
        if (!FindOperator(m, out Operator eo)) return Answer.Error(code, "EO_ID_UNKNOWN", "Unknown EO_ID");
        eo.Data = m;
        return Answer.Ok(new JsonObject { ["Code"] = code, ["EO_ID"] = eo.EoId });
    }

    private IResult DeregisterOperator(string code, JsonObject m)
    {
        if (!FindOperator(m, out Operator eo)) return Answer.Error(code, "EO_ID_UNKNOWN", "Unknown EO_ID");
        eo.Active = false;
        return Answer.Ok(new JsonObject { ["Code"] = code, ["EO_ID"] = eo.EoId });
    }

    private IResult FacilityList(string code, JsonObject m)
    {
        if (!FindOperator(m, out Operator eo)) return Answer.Error(code, "EO_ID_UNKNOWN", "Unknown EO_ID");
        string fId = Answer.Text(m, "F_ID");
        var list = new JsonArray();
        foreach (Facility f in facilities.Values.Where(f => f.EoId == eo.EoId && f.Active && (fId.Length == 0 || f.FId == fId)))
        {
            string Field(string v1, string v2) => Answer.Text(f.Data, v1).Length > 0 ? Answer.Text(f.Data, v1) : Answer.Text(f.Data, v2);
            list.Add(new JsonObject
            {
                ["F_ID"] = f.FId, ["F_Address"] = Field("F_Address", "F_StreetName"), ["F_StreetNumber"] = Answer.Text(f.Data, "F_StreetNumber"),
                ["F_StreetFraction"] = Answer.Text(f.Data, "F_StreetFraction"), ["F_PostalCode"] = Answer.Text(f.Data, "F_PostalCode"),
                ["F_City"] = Field("F_City", "F_Municipality"),
            });
        }
        return Answer.Ok(new JsonObject { ["Code"] = code, ["Errors"] = new JsonArray(), ["Req_EO_ID"] = eo.EoId, ["Tax_N"] = eo.TaxN, ["F_ID"] = fId, ["Facility_List"] = list });
    }

    private IResult RegisterFacility(string code, JsonObject m)
    {
        string missing = Answer.Missing(m, "EO_ID", "F_Address|F_StreetName", "F_Country", "F_Type");
        if (missing != null) return MissingField(code, missing);
        if (!FindOperator(m, out Operator eo)) return Answer.Error(code, "EO_ID_UNKNOWN", "Unknown EO_ID");
        var f = new Facility { FId = $"FPT{++serial:D8}", EoId = eo.EoId, Data = m };
        facilities[f.FId] = f;
        return Answer.Ok(new JsonObject { ["Code"] = code, ["F_ID"] = f.FId });
    }

    private IResult ChangeFacility(string code, JsonObject m, bool correction)
    {
        string missing = Answer.Missing(m, "EO_ID", "F_ID");
        if (missing != null) return MissingField(code, missing);
        if (!facilities.TryGetValue(Answer.Text(m, "F_ID"), out Facility f) || !f.Active || f.EoId != Answer.Text(m, "EO_ID"))
            return Answer.Error(code, "F_ID_UNKNOWN", "Unknown F_ID for this EO_ID");
        if (correction)
        {
            foreach (var field in m.Where(x => x.Value != null && x.Value.ToString().Length > 0).ToList()) f.Data[field.Key] = field.Value.DeepClone();
        }
        else
        {
            f.Active = false;
        }
        return Answer.Ok(new JsonObject { ["Code"] = code, ["F_ID"] = f.FId });
    }

    // ISA: the codes are issued at once while the operator's prepaid credit lasts; beyond it the
    // request waits for a payment that this stand-in never receives.
    private IResult IssueUis(string code, JsonObject m)
    {
        string missing = Answer.Missing(m, "EO_ID", "F_ID", "Req_Quantity");
        if (missing != null) return MissingField(code, missing);
        int quantity = int.TryParse(Answer.Text(m, "Req_Quantity"), out int q) ? q : 0;
        if (quantity <= 0) return Answer.Error(code, "REQ_QUANTITY_INVALID", "Req_Quantity must be positive");
        if (!FindOperator(m, out Operator eo)) return Answer.Error(code, "EO_ID_UNKNOWN", "Unknown EO_ID");
        if (!facilities.TryGetValue(Answer.Text(m, "F_ID"), out Facility f) || !f.Active || f.EoId != eo.EoId)
            return Answer.Error(code, "F_ID_UNKNOWN", "Unknown F_ID for this EO_ID");
        var request = new UiRequest { EoId = eo.EoId };
        if (quantity <= credit)
        {
            credit -= quantity;
            request.Codes = Enumerable.Range(0, quantity).Select(_ => "A" + Convert.ToHexString(RandomNumberGenerator.GetBytes(10))).ToList();
        }
        uiRequests[code] = request;
        return Answer.Ok(new JsonObject { ["Code"] = code, ["Req_Status"] = request.Codes != null ? "CONCLUDED" : "PAYMENT_PENDING" });
    }

    private IResult RetrieveUis(string code, JsonObject m)
    {
        if (!uiRequests.TryGetValue(Answer.Text(m, "Req_Code"), out UiRequest request) || request.EoId != Answer.Text(m, "EO_ID"))
            return Answer.Error(code, "REQ_CODE_UNKNOWN", "Unknown Req_Code for this EO_ID");
        if (request.Codes == null) return Answer.Ok(new JsonObject { ["Code"] = code, ["Req_Status"] = "PAYMENT_PENDING" });
        return Answer.Ok(new JsonObject { ["Code"] = code, ["Req_Status"] = "CONCLUDED", ["Req_aUI"] = new JsonArray(request.Codes.Select(c => (JsonNode)c).ToArray()) });
    }

    private IResult Deactivate(string code, JsonObject m)
    {
        string list = Answer.Text(m, "Deact_Type") switch { "1" => "Deact_upUI", "2" => "Deact_aUI", _ => null };
        if (list == null) return Answer.Error(code, "DEACT_TYPE_INVALID", "Deact_Type must be 1 or 2");
        string missing = Answer.Missing(m, "EO_ID", "Deact_Reason1", list);
        if (missing != null) return MissingField(code, missing);
        if (!FindOperator(m, out _)) return Answer.Error(code, "EO_ID_UNKNOWN", "Unknown EO_ID");
        deactivated.UnionWith(Answer.List(m, list));
        return Answer.Ok(new JsonObject { ["Code"] = code });
    }

    private IResult Recall(string code, JsonObject m)
    {
        string missing = Answer.Missing(m, "EO_ID", "Recall_CODE", "Recall_Reason1");
        if (missing != null) return MissingField(code, missing);
        string recall = Answer.Text(m, "Recall_CODE");
        if (!codes.Contains(recall) || !recalled.Add(recall)) return Answer.Error(code, "RECALL_CODE_UNKNOWN", "Recall_CODE " + recall + " is not a request that can be recalled");
        return Answer.Ok(new JsonObject { ["Code"] = code });
    }
}

public sealed class Router
{
    private const string UIs = "upUIs|aUIs";
    private static readonly Dictionary<string, string[]> Mandatory = new()
    {
        ["EPA"] = new[] { "EO_ID", "F_ID", "Event_Time", "aUI", "Aggregated_UIs1|Aggregated_UIs2" },
        ["EPR"] = new[] { "EO_ID", "Event_Time", "Payment_Date", "Payment_Type", "Payment_Amount", "Payment_Currency", "Payment_Payer1", "Payment_Recipient", "Payment_Invoice" },
        ["EDP"] = new[] { "EO_ID", "F_ID", "Event_Time", "Destination_ID1", "Transport_mode", UIs },
        ["EDX"] = new[] { "EO_ID", "F_ID", "Event_Time", "Destination_1", "Transport_mode", UIs },
        ["ERP"] = new[] { "EO_ID", "F_ID", "Event_Time", "Product_Return", UIs },
        ["EUD"] = new[] { "EO_ID", "F_ID", "Event_Time", "aUI" },
        ["EVR"] = new[] { "EO_ID", "F_ID", "Event_Time", UIs },
        ["EIV"] = new[] { "EO_ID", "Event_Time", "Invoice_Type1", "Invoice_Number", "Invoice_Date", "Invoice_Seller", "Invoice_Buyer1", "Invoice_Net", "Invoice_Currency" },
        ["EPO"] = new[] { "EO_ID", "Event_Time", "Order_Number", "Order_Date", UIs },
        ["RCL"] = new[] { "EO_ID", "Recall_CODE", "Recall_Reason1" },
        ["ETL"] = new[] { "EO_ID", "Destination_ID1", "Transport_mode", UIs },
        ["IRA"] = new[] { "EO_ID", "F_ID", "Event_Time", "aUI" },
    };
    private readonly HashSet<string> codes = new(), recalled = new();

    public IResult Handle(JsonObject m, byte[] body, string hash)
    {
        if (hash.Length > 0 && !hash.Equals(Convert.ToHexString(MD5.HashData(body)), StringComparison.OrdinalIgnoreCase))
            return Answer.Error("", "HASH_MISMATCH", "X-OriginalHash is not the MD5 of the message");
        string type = Answer.Text(m, "Message_Type");
        if (!Mandatory.TryGetValue(type, out string[] fields)) return Answer.Error("", "MESSAGE_TYPE_UNKNOWN", "Unknown Message_Type " + type);
        string missing = Answer.Missing(m, fields);
        if (missing != null) return Answer.Error("", "MANDATORY_FIELD_MISSING", missing + " is mandatory for " + type);
        lock (this)
        {
            if (type == "RCL")
            {
                string recall = Answer.Text(m, "Recall_CODE");
                if (!codes.Contains(recall) || !recalled.Add(recall)) return Answer.Error("", "RECALL_CODE_UNKNOWN", "Recall_CODE " + recall + " is not a message that can be recalled");
            }
            string code = Guid.NewGuid().ToString().ToUpperInvariant();
            codes.Add(code);
            return Answer.Ok(new JsonObject { ["Code"] = code });
        }
    }
}
