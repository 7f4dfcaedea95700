/*
 * Plugs serializers for Unity's Vector3 and Quaternion into the Mech3DotNet exchange format.
 * SetupConverters runs before the first scene loads and replaces the library's default converter
 * list with these two. Each converter writes a struct of named float fields and reads them back in
 * any order, rejecting unknown names.
 */
using System;
using System.Collections.Generic;
using Mech3DotNet.Exchange;
using UnityEngine;

public static class UnityJsonConverters
{

    /// <summary>
    /// Unity calls this automatically before the first scene is loaded, so the converters are in
    /// place before scene objects start.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void SetupConverters()
    {
        List<TypeConverter> customConverters = new List<TypeConverter>();
        customConverters.Add(TypeConverter.From(QuaternionConverter.Converter));
        customConverters.Add(TypeConverter.From(Vector3Converter.Converter));

        Mech3DotNet.Exchange.Options.DefaultConverters = customConverters;
        Debug.Log("Unity type converters set up");
    }
}

public static class Vector3Converter
{
    /// <summary>
    /// Pairs Deserialize and Serialize into the converter object that SetupConverters registers.
    /// </summary>
    public static readonly TypeConverter<Vector3> Converter =
        new TypeConverter<Vector3>(Deserialize, Serialize);

    public static void Serialize(Vector3 v, Serializer s)
    {
        // The count passed to SerializeStruct matches the three name/value pairs written after it;
        // keep the two in step when adding fields.
        s.SerializeStruct(3);
        s.SerializeFieldName("x");
        s.SerializeF32(v.x);
        s.SerializeFieldName("y");
        s.SerializeF32(v.y);
        s.SerializeFieldName("z");
        s.SerializeF32(v.z);
    }

    public static Vector3 Deserialize(Deserializer d)
    {
        // Each component waits in its own Field until all names are read, which lets fields arrive
        // in any order. Unwrap then produces the float and is given the type and field name. Any
        // name other than x, y or z throws UnknownFieldException.
        var fields = new Fields
        {
            x = new Field<float>(),
            y = new Field<float>(),
            z = new Field<float>(),
        };

        foreach (string fieldName in d.DeserializeStruct())
        {
            switch (fieldName)
            {
                case "x": fields.x.Value = d.DeserializeF32(); break;
                case "y": fields.y.Value = d.DeserializeF32(); break;
                case "z": fields.z.Value = d.DeserializeF32(); break;

                default: throw new UnknownFieldException("Vector3", fieldName);
            }
        }

        return new Vector3(fields.x.Unwrap("Vector3", "x"), fields.y.Unwrap("Vector3", "y"), fields.z.Unwrap("Vector3", "z"));
    }

    private struct Fields
    {
        public Field<float> x;
        public Field<float> y;
        public Field<float> z;
    }
}

public static class QuaternionConverter
{
    public static readonly TypeConverter<Quaternion> Converter =
        new TypeConverter<Quaternion>(Deserialize, Serialize);

    public static void Serialize(Quaternion v, Serializer s)
    {
        // Writes x, y, z and w as four fields, the same order in which Quaternion's constructor
        // takes them on read.
        s.SerializeStruct(4);
        s.SerializeFieldName("x");
        s.SerializeF32(v.x);
        s.SerializeFieldName("y");
        s.SerializeF32(v.y);
        s.SerializeFieldName("z");
        s.SerializeF32(v.z);
        s.SerializeFieldName("w");
        s.SerializeF32(v.w);
    }

    public static Quaternion Deserialize(Deserializer d)
    {
        // Same scheme as Vector3Converter.Deserialize with a fourth field, w; unknown names throw.
        var fields = new Fields
        {
            x = new Field<float>(),
            y = new Field<float>(),
            z = new Field<float>(),
            w = new Field<float>(),
        };

        foreach (string fieldName in d.DeserializeStruct())
        {
            switch (fieldName)
            {
                case "x": fields.x.Value = d.DeserializeF32(); break;
                case "y": fields.y.Value = d.DeserializeF32(); break;
                case "z": fields.z.Value = d.DeserializeF32(); break;
                case "w": fields.w.Value = d.DeserializeF32(); break;

                default: throw new UnknownFieldException("Quaternion", fieldName);
            }
        }

        return new Quaternion(fields.x.Unwrap("Quaternion", "x"), fields.y.Unwrap("Quaternion", "y"), fields.z.Unwrap("Quaternion", "z"), fields.w.Unwrap("Quaternion", "w"));
    }

    private struct Fields
    {
        public Field<float> x;
        public Field<float> y;
        public Field<float> z;
        public Field<float> w;
    }
}
