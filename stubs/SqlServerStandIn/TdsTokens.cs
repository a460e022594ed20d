// SQL Server stand-in (not SQL Server): the TDS tokens that the stand-in answers with, and
// the parameter values (TYPE_INFO + value) that SqlClient and FreeTDS send in RPCs.
using System.Text;
using Npgsql;

namespace SqlServerStandIn;

public sealed class TokenWriter
{
    private static readonly Encoding Ucs2 = Encoding.Unicode;
    private static readonly DateTime SqlEpoch = new(1900, 1, 1);
    private readonly MemoryStream data = new();
    private readonly BinaryWriter w;

    public TokenWriter() => w = new BinaryWriter(data);

    public byte[] ToArray() => data.ToArray();

    private void BVarChar(string s) { w.Write((byte)s.Length); w.Write(Ucs2.GetBytes(s)); }

    // The tokens with a USHORT length: their body is written to 'body' first.
    private readonly MemoryStream body = new();

    private void Emit(byte token)
    {
        w.Write(token);
        w.Write((ushort)body.Length);
        w.Write(body.ToArray());
        body.SetLength(0);
    }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        var b = new BinaryWriter(body);
        b.Write(type);
        b.Write((byte)newValue.Length); b.Write(Ucs2.GetBytes(newValue));
        b.Write((byte)oldValue.Length); b.Write(Ucs2.GetBytes(oldValue));
        Emit(0xE3);
    }

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        var b = new BinaryWriter(body);
        b.Write(type);
        b.Write((byte)newValue.Length); b.Write(newValue);
        b.Write((byte)oldValue.Length); b.Write(oldValue);
        Emit(0xE3);
    }

    public void LoginAck(uint tdsVersion)
    {
        var b = new BinaryWriter(body);
        b.Write((byte)1);
        b.Write(new[] { (byte)(tdsVersion >> 24), (byte)(tdsVersion >> 16), (byte)(tdsVersion >> 8), (byte)tdsVersion });
        b.Write((byte)"Microsoft SQL Server".Length); b.Write(Ucs2.GetBytes("Microsoft SQL Server"));
        b.Write(new byte[] { 16, 0, 0, 0 });
        Emit(0xAD);
    }

    public void Error(int number, byte severity, string message)
    {
        var b = new BinaryWriter(body);
        b.Write(number);
        // The state is always 1, the server and procedure names are always empty and the line
        // number is always 1; a real SQL Server fills these in from the instance and the statement
        // that failed.
        b.Write((byte)1);
        b.Write(severity);
        b.Write((ushort)message.Length); b.Write(Ucs2.GetBytes(message));
        b.Write((byte)0);
        b.Write((byte)0);
        b.Write(1);
        Emit(0xAA);
    }

    public void Done(byte token, ushort status, ushort curCmd, long rows)
    {
        w.Write(token);
        w.Write(status);
        w.Write(curCmd);
        w.Write(rows);
    }

    public void ReturnStatus(int value)
    {
        w.Write((byte)0x79);
        w.Write(value);
    }

    // COLMETADATA and ROWs: text as NVARCHAR(MAX), integers as INTN, numbers as FLTN,
    // bool as BITN, dates as DATETIMN.
    public long ResultSet(NpgsqlDataReader rd)
    {
        int n = rd.FieldCount;
        var kinds = new char[n];
        var sizes = new byte[n];
        w.Write((byte)0x81);
        w.Write((ushort)n);
        for (int i = 0; i < n; i++)
        {
            Type t = rd.GetFieldType(i);
            w.Write(0);            // user type
            w.Write((ushort)1);    // nullable
            // Column types come only from the reader's .NET type. Decimals go out as an 8-byte
            // float, and every unmatched type, binary included, goes out as NVARCHAR(MAX) text.
            // SQL Server instead describes each column with its declared type, precision and
            // length.
            if (t == typeof(short) || t == typeof(int) || t == typeof(long))
            {
                kinds[i] = 'i';
                sizes[i] = (byte)(t == typeof(short) ? 2 : t == typeof(int) ? 4 : 8);
                w.Write((byte)0x26); w.Write(sizes[i]);
            }
            else if (t == typeof(decimal) || t == typeof(double) || t == typeof(float))
            {
                kinds[i] = 'f';
                w.Write((byte)0x6D); w.Write((byte)8);
            }
            else if (t == typeof(bool))
            {
                kinds[i] = 'b';
                w.Write((byte)0x68); w.Write((byte)1);
            }
            else if (t == typeof(DateTime))
            {
                kinds[i] = 'd';
                w.Write((byte)0x6F); w.Write((byte)8);
            }
            else
            {
                kinds[i] = 's';
                w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
            }
            string name = rd.GetName(i);
            BVarChar(name == "?column?" ? "" : name);
        }

        long rows = 0;
        while (rd.Read())
        {
            rows++;
            w.Write((byte)0xD1);
            for (int i = 0; i < n; i++)
            {
                object v = rd.GetValue(i);
                bool isNull = v is DBNull;
                switch (kinds[i])
                {
                    case 'i':
                        if (isNull) { w.Write((byte)0); break; }
                        w.Write(sizes[i]);
                        if (sizes[i] == 2) w.Write(Convert.ToInt16(v)); else if (sizes[i] == 4) w.Write(Convert.ToInt32(v)); else w.Write(Convert.ToInt64(v));
                        break;
                    case 'f':
                        if (isNull) { w.Write((byte)0); break; }
                        w.Write((byte)8); w.Write(Convert.ToDouble(v));
                        break;
                    case 'b':
                        if (isNull) { w.Write((byte)0); break; }
                        w.Write((byte)1); w.Write((byte)((bool)v ? 1 : 0));
                        break;
                    case 'd':
                        if (isNull) { w.Write((byte)0); break; }
                        DateTime d = (DateTime)v;
                        w.Write((byte)8);
                        w.Write((int)(d.Date - SqlEpoch).TotalDays);
                        w.Write((uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
                        break;
                    default:
                        if (isNull) { w.Write(ulong.MaxValue); break; }
                        byte[] text = Ucs2.GetBytes(v is byte[] bytes ? Convert.ToBase64String(bytes) : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                        w.Write((ulong)text.Length);
                        if (text.Length > 0) { w.Write(text.Length); w.Write(text); }
                        w.Write(0);
                        break;
                }
            }
        }
        return rows;
    }
}

public static class TdsValues
{
    private static readonly DateTime SqlEpoch = new(1900, 1, 1);

    // Reads one TYPE_INFO and the value after it.
    public static object Read(BinaryReader r)
    {
        byte type = r.ReadByte();
        switch (type)
        {
            case 0x1F: return null;
            case 0x30: return (int)r.ReadByte();
            case 0x32: return r.ReadByte() != 0;
            case 0x34: return (int)r.ReadInt16();
            case 0x38: return r.ReadInt32();
            case 0x7F: return r.ReadInt64();
            case 0x3B: return (double)r.ReadSingle();
            case 0x3E: return r.ReadDouble();
            case 0x3D: return DateTime8(r);
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24:
            {
                r.ReadByte();
                byte len = r.ReadByte();
                if (len == 0) return null;
                byte[] b = r.ReadBytes(len);
                return type switch
                {
                    0x26 => len switch { 1 => (int)b[0], 2 => (int)BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) },
                    0x68 => b[0] != 0,
                    0x6D => len == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b),
                    0x6F => len == 4 ? SqlEpoch.AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2)) : DateTime8(new BinaryReader(new MemoryStream(b))),
                    0x24 => new Guid(b).ToString().ToUpperInvariant(),
                    _ => len == 4 ? BitConverter.ToInt32(b) / 10000m : ((long)BitConverter.ToUInt32(b) << 32 | BitConverter.ToUInt32(b, 4)) / 10000m,
                };
            }
            case 0x6A: case 0x6C:
            {
                r.ReadByte();
                r.ReadByte();
                byte scale = r.ReadByte();
                byte len = r.ReadByte();
                if (len == 0) return null;
                bool positive = r.ReadByte() == 1;
                byte[] mag = r.ReadBytes(len - 1);
                var value = new System.Numerics.BigInteger(mag, isUnsigned: true);
                decimal d = (decimal)value / (decimal)Math.Pow(10, scale);
                return positive ? d : -d;
            }
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
            {
                ushort max = r.ReadUInt16();
                bool unicode = type is 0xE7 or 0xEF, binary = type is 0xA5 or 0xAD;
                if (!binary) r.ReadBytes(5);
                byte[] b;
                if (max == 0xFFFF)
                {
                    b = ReadPlp(r);
                }
                else
                {
                    ushort len = r.ReadUInt16();
                    b = len == 0xFFFF ? null : r.ReadBytes(len);
                }
                return b == null ? null : binary ? b : Text(b, unicode);
            }
            case 0x23: case 0x63: case 0x22:
            {
                r.ReadInt32();
                if (type != 0x22) r.ReadBytes(5);
                int len = r.ReadInt32();
                if (len == -1) return null;
                byte[] b = r.ReadBytes(len);
                return type == 0x22 ? b : Text(b, type == 0x63);
            }
            default:
                // Parameter types not listed above, such as date, time, datetime2 and
                // datetimeoffset, end in error 8016 here, although SQL Server accepts them.
                throw new TdsError(8016, $"Parameter type 0x{type:X2} is not served by this stand-in.");
        }
    }

    private static string Text(byte[] b, bool unicode) => unicode ? Encoding.Unicode.GetString(b) : Encoding.GetEncoding(1252).GetString(b);

    private static DateTime DateTime8(BinaryReader r)
    {
        int days = r.ReadInt32();
        uint ticks = r.ReadUInt32();
        return SqlEpoch.AddDays(days).AddMilliseconds(Math.Round(ticks / 0.3));
    }

    private static byte[] ReadPlp(BinaryReader r)
    {
        ulong total = r.ReadUInt64();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (int chunk = r.ReadInt32(); chunk != 0; chunk = r.ReadInt32()) ms.Write(r.ReadBytes(chunk));
        return ms.ToArray();
    }
}
