// Small replacement for a Unity GeoJSON library (GeoJSON), outside code: parses GeoJSON text (through Newtonsoft.Json) into features and position lists.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GeoJSON
{
    public class GeoJSONObject
    {
        public string type;

        /// <summary>Reads a FeatureCollection, a Feature or a bare geometry.</summary>
        public static GeoJSONObject Deserialize(string text)
        {
            return Read(JObject.Parse(text));
        }

        static GeoJSONObject Read(JObject json)
        {
            string type = (string)json["type"];
            switch (type)
            {
                case "FeatureCollection":
                    var features = json["features"] as JArray;
                    return new FeatureCollection
                    {
                        type = type,
                        features = features == null ? new List<FeatureObject>() : features.Select(f => (FeatureObject)Read((JObject)f)).ToList()
                    };
                case "Feature":
                    var geometry = json["geometry"] as JObject;
                    var properties = json["properties"] as JObject;
                    return new FeatureObject
                    {
                        type = type,
                        geometry = geometry == null ? null : (GeometryObject)Read(geometry),
                        properties = properties == null ? new Dictionary<string, object>() : properties.ToObject<Dictionary<string, object>>()
                    };
                default:
                    return GeometryObject.Read(type, json["coordinates"]);
            }
        }
    }

    public class FeatureCollection : GeoJSONObject
    {
        public List<FeatureObject> features = new List<FeatureObject>();
    }

    public class FeatureObject : GeoJSONObject
    {
        public GeometryObject geometry;
        public Dictionary<string, object> properties = new Dictionary<string, object>();
    }

    /// <summary>One [longitude, latitude] position.</summary>
    public class PositionObject
    {
        public float longitude;
        public float latitude;

        public PositionObject(float longitude, float latitude) { this.longitude = longitude; this.latitude = latitude; }

        public Vector2 pos { get { return new Vector2(longitude, latitude); } }
    }

    public abstract class GeometryObject : GeoJSONObject
    {
        public abstract PositionObject FirstPosition();

        static PositionObject Position(JToken p) { return new PositionObject((float)p[0], (float)p[1]); }
        static List<PositionObject> Line(JToken l) { return l.Select(Position).ToList(); }

        internal static GeometryObject Read(string type, JToken c)
        {
            switch (type)
            {
                case "Point":
                    return new ArrayGeometryObject { type = type, coordinates = new List<PositionObject> { Position(c) } };
                case "MultiPoint":
                    return new ArrayGeometryObject { type = type, coordinates = Line(c) };
                case "LineString":
                    return new ArrayArrayGeometryObject { type = type, coordinates = new List<List<PositionObject>> { Line(c) } };
                case "MultiLineString":
                    return new ArrayArrayGeometryObject { type = type, coordinates = c.Select(Line).ToList() };
                case "Polygon":
                    return new ArrayArrayArrayGeometryObject { type = type, coordinates = c.Select(Line).ToList() };
                case "MultiPolygon":
                    return new ArrayArrayArrayGeometryObject { type = type, coordinates = c.SelectMany(poly => poly.Select(Line)).ToList() };
                default:
                    throw new FormatException("Unsupported GeoJSON type: " + type);
            }
        }
    }

    /// <summary>Point / MultiPoint: a list of positions.</summary>
    public class ArrayGeometryObject : GeometryObject
    {
        public List<PositionObject> coordinates;
        public override PositionObject FirstPosition() { return coordinates[0]; }
    }

    /// <summary>LineString / MultiLineString: lists of positions (one per line).</summary>
    public class ArrayArrayGeometryObject : GeometryObject
    {
        public List<List<PositionObject>> coordinates;
        public override PositionObject FirstPosition() { return coordinates[0][0]; }
    }

    /// <summary>Polygon / MultiPolygon: rings of positions (those of every polygon, in order).</summary>
    public class ArrayArrayArrayGeometryObject : GeometryObject
    {
        public List<List<PositionObject>> coordinates;
        public override PositionObject FirstPosition() { return coordinates[0][0]; }
    }
}
