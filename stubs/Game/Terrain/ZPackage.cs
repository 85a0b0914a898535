// Stand-in for the game's ZPackage: a binary buffer that the game writes values into and reads
// them back from, in order (RPC arguments, ZDO byte arrays, terrain data).
using System.IO;
using System.Text;
using UnityEngine;

public partial class ZPackage
{
    public MemoryStream m_stream = new MemoryStream();
    public BinaryWriter m_writer;
    public BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream, Encoding.UTF8, true);
        m_reader = new BinaryReader(m_stream, Encoding.UTF8, true);
    }

    public ZPackage(byte[] data) : this()
    {
        m_writer.Write(data);
        m_writer.Flush();
        m_stream.Position = 0;
    }

    public void Clear() { m_writer.Flush(); m_stream.SetLength(0); m_stream.Position = 0; }
    public byte[] GetArray() { m_writer.Flush(); return m_stream.ToArray(); }
    public int Size() { m_writer.Flush(); return (int)m_stream.Length; }
    public int GetPos() => (int)m_stream.Position;
    public void SetPos(int pos) { m_writer.Flush(); m_stream.Position = pos; }

    public void Write(int value) => m_writer.Write(value);
    public void Write(uint value) => m_writer.Write(value);
    public void Write(long value) => m_writer.Write(value);
    public void Write(ulong value) => m_writer.Write(value);
    public void Write(float value) => m_writer.Write(value);
    public void Write(double value) => m_writer.Write(value);
    public void Write(bool value) => m_writer.Write(value);
    public void Write(byte value) => m_writer.Write(value);
    public void Write(string value) => m_writer.Write(value ?? "");
    public void Write(byte[] value) { m_writer.Write(value.Length); m_writer.Write(value); }
    public void Write(ZPackage pkg) => Write(pkg.GetArray());
    public void Write(Vector3 v) { m_writer.Write(v.x); m_writer.Write(v.y); m_writer.Write(v.z); }
    public void Write(Quaternion q) { m_writer.Write(q.x); m_writer.Write(q.y); m_writer.Write(q.z); m_writer.Write(q.w); }
    public void Write(ZDOID id) { m_writer.Write(id.m_userID); m_writer.Write(id.m_id); }

    public int ReadInt() => m_reader.ReadInt32();
    public uint ReadUInt() => m_reader.ReadUInt32();
    public long ReadLong() => m_reader.ReadInt64();
    public ulong ReadULong() => m_reader.ReadUInt64();
    public float ReadSingle() => m_reader.ReadSingle();
    public double ReadDouble() => m_reader.ReadDouble();
    public bool ReadBool() => m_reader.ReadBoolean();
    public byte ReadByte() => m_reader.ReadByte();
    public string ReadString() => m_reader.ReadString();
    public byte[] ReadByteArray() => m_reader.ReadBytes(m_reader.ReadInt32());
    public ZPackage ReadPackage() => new ZPackage(ReadByteArray());
    public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
    public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
    public ZDOID ReadZDOID() => new ZDOID(ReadLong(), ReadUInt());
}
