// Stand-in of the host (MicroStation CONNECT): design files, models, elements and item instances of Bentley.DgnPlatformNET.
// A design file or cell library is a small XML file of this stand-in's own (not DGN): see README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Bentley.CifNET.GeometryModel;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;

namespace Bentley.DgnPlatformNET
{
    public enum StatusInt
    {
        Success = 0,
        Error = 32768
    }

    public enum MSElementType
    {
        CellHeader = 2,
        Line = 3,
        LineString = 4,
        Shape = 6,
        Solid = 19,
        SharedCell = 35
    }

    public enum RelativePathPreference
    {
        Default,
        ForceRelative
    }

    public class LevelHandle
    {
        public string Name { get; internal set; }
    }

    public class ModelIndex
    {
        public int Id { get; internal set; }
    }

    public class ModelIndexCollection : List<ModelIndex>
    {
    }

    public class DgnDocumentMoniker
    {
        public string FullPath { get; private set; }

        /// <summary>
        /// Only fullPath is kept; portableName, searchPath, providerId, basePath and preference are
        /// ignored in this stub, whereas the platform uses them to build and resolve the document's
        /// moniker.
        /// </summary>
        public static DgnDocumentMoniker CreatePortableMoniker(string portableName, string fullPath, string searchPath, string providerId, string basePath, RelativePathPreference preference = RelativePathPreference.Default)
        {
            return new DgnDocumentMoniker { FullPath = fullPath };
        }
    }

    public class DgnAttachment
    {
        public DgnDocumentMoniker Moniker { get; internal set; }
        public string ModelName { get; internal set; }
        public bool LocateLock { get; private set; }

        public void SetLocateLock(bool locked)
        {
            LocateLock = locked;
        }

        /// <summary>
        /// In this stub, the attachment is never written to the model and the call always reports
        /// Success. In the platform, this call writes the attachment into the model it was created
        /// on.
        /// </summary>
        public StatusInt WriteToModel(bool write)
        {
            return StatusInt.Success;
        }
    }

    public abstract class DgnModelRef
    {
        public DgnAttachment CreateDgnAttachment(DgnDocumentMoniker moniker, string modelName)
        {
            return File.Exists(moniker.FullPath) ? new DgnAttachment { Moniker = moniker, ModelName = modelName } : null;
        }
    }

    /// <summary>
    /// 模型：元素、线形与走廊
    /// </summary>
    public class DgnModel : DgnModelRef
    {
        internal readonly List<Element> Elements = new List<Element>();
        internal XElement Node;

        public string ModelName { get; internal set; }
        public bool Is3d { get; internal set; }
        public GeometricModel GeometricModel { get; internal set; }

        public IEnumerable<Element> GetGraphicElements()
        {
            return Elements.ToList();
        }
    }

    /// <summary>
    /// 设计文件（本替身的 XML 格式）：层、模型
    /// </summary>
    public class DgnFile
    {
        private XDocument document;
        private string fileName;

        public List<DgnModel> Models { get; } = new List<DgnModel>();

        /// <summary>
        /// 读入设计文件或单元库；文件不存在时返回 null
        /// </summary>
        public static DgnFile Load(string path)
        {
            if (!File.Exists(path)) return null;
            var file = new DgnFile { fileName = Path.GetFullPath(path), document = XDocument.Load(path) };
            foreach (var m in file.document.Root.Elements("model"))
            {
                var model = new DgnModel
                {
                    ModelName = (string)m.Attribute("name"),
                    Is3d = (string)m.Attribute("is3d") == "true",
                    GeometricModel = GeometricModel.Read(m),
                    Node = m
                };
                foreach (var e in m.Elements("element"))
                {
                    var element = Element.FromXml(e);
                    element.DgnModel = model;
                    model.Elements.Add(element);
                }
                file.Models.Add(model);
            }
            return file;
        }

        public string GetFileName()
        {
            return fileName;
        }

        public LevelHandle GetLevelByName(string name)
        {
            return document.Root.Elements("level").Any(l => (string)l.Attribute("name") == name) ? new LevelHandle { Name = name } : null;
        }

        public ModelIndexCollection GetModelIndexCollection()
        {
            var c = new ModelIndexCollection();
            c.AddRange(Models.Select((m, i) => new ModelIndex { Id = i }));
            return c;
        }

        public DgnModel LoadRootModelById(out StatusInt status, int id)
        {
            status = id >= 0 && id < Models.Count ? StatusInt.Success : StatusInt.Error;
            return status == StatusInt.Success ? Models[id] : null;
        }

        /// <summary>
        /// 以同一格式写回文件
        /// </summary>
        public void Save()
        {
            foreach (var model in Models)
            {
                model.Node.Elements("element").Remove();
                model.Node.Add(model.Elements.Select(e => e.ToXml()));
            }
            document.Save(fileName);
        }
    }
}

namespace Bentley.DgnPlatformNET.Elements
{
    /// <summary>
    /// 元素：类型、名称、原点、旋转、顶点、子元素、层、颜色/线宽/线型、ItemType 实例
    /// </summary>
    public class Element
    {
        public MSElementType ElementType { get; set; }
        public string Name { get; set; }
        public DPoint3d Origin { get; set; }
        public DMatrix3d Rotation { get; set; } = DMatrix3d.Identity;
        public List<DPoint3d> Points { get; set; } = new List<DPoint3d>();
        public List<Element> Children { get; set; } = new List<Element>();
        public string Level { get; set; }
        public int Color { get; set; }
        public int Weight { get; set; }
        public int Style { get; set; }
        public List<DgnECInstance> ItemInstances { get; } = new List<DgnECInstance>();
        public DgnModel DgnModel { get; internal set; }

        /// <summary>
        /// 加入当前激活模型
        /// </summary>
        public StatusInt AddToModel()
        {
            if (DgnModel != null) return StatusInt.Error;
            DgnModel = Session.Instance.GetActiveDgnModel();
            DgnModel.Elements.Add(this);
            return StatusInt.Success;
        }

        public StatusInt DeleteFromModel()
        {
            if (DgnModel == null || !DgnModel.Elements.Remove(this)) return StatusInt.Error;
            DgnModel = null;
            return StatusInt.Success;
        }

        /// <summary>
        /// p → fixedPoint + matrix·(p − fixedPoint) + shift，作用于原点、顶点与子元素
        /// </summary>
        public void ApplyTransform(DMatrix3d matrix, DPoint3d fixedPoint, DVector3d shift)
        {
            Func<DPoint3d, DPoint3d> t = p => fixedPoint + matrix.Multiply(p - fixedPoint) + shift;
            Origin = t(Origin);
            Points = Points.Select(t).ToList();
            Rotation = matrix * Rotation;
            Children.ForEach(c => c.ApplyTransform(matrix, fixedPoint, shift));
        }

        public Element Copy()
        {
            return FromXml(ToXml());
        }

        private static string Format(double v)
        {
            return v.ToString("R", CultureInfo.InvariantCulture);
        }

        private static string Format(DPoint3d p)
        {
            return Format(p.X) + "," + Format(p.Y) + "," + Format(p.Z);
        }

        internal XElement ToXml()
        {
            var x = new XElement("element", new XAttribute("type", ElementType), new XAttribute("name", Name ?? ""),
                new XAttribute("origin", Format(Origin)),
                new XAttribute("rotation", string.Join(",", Enumerable.Range(0, 9).Select(i => Format(Rotation[i / 3, i % 3])))));
            if (Points.Count > 0) x.Add(new XAttribute("points", string.Join(" ", Points.Select(Format))));
            if (Level != null) x.Add(new XAttribute("level", Level));
            if (Color != 0) x.Add(new XAttribute("color", Color));
            if (Weight != 0) x.Add(new XAttribute("weight", Weight));
            if (Style != 0) x.Add(new XAttribute("style", Style));
            x.Add(ItemInstances.Select(i => new XElement("item", new XAttribute("class", i.ClassName), i.Values.Select(v => new XAttribute(v.Key, v.Value)))));
            x.Add(Children.Select(c => c.ToXml()));
            return x;
        }

        internal static Element FromXml(XElement x)
        {
            var e = new Element
            {
                ElementType = (MSElementType)Enum.Parse(typeof(MSElementType), (string)x.Attribute("type") ?? "CellHeader"),
                Name = (string)x.Attribute("name"),
                Origin = GeometricModel.ParsePoints((string)x.Attribute("origin") ?? "0,0,0")[0],
                Points = GeometricModel.ParsePoints((string)x.Attribute("points")),
                Level = (string)x.Attribute("level"),
                Color = (int?)x.Attribute("color") ?? 0,
                Weight = (int?)x.Attribute("weight") ?? 0,
                Style = (int?)x.Attribute("style") ?? 0,
                Children = x.Elements("element").Select(FromXml).ToList()
            };
            if (x.Attribute("rotation") != null)
                e.Rotation = new DMatrix3d(((string)x.Attribute("rotation")).Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray());
            foreach (var i in x.Elements("item"))
            {
                var instance = new DgnECInstance((string)i.Attribute("class"), e);
                foreach (var a in i.Attributes().Where(a => a.Name != "class")) instance.Values[a.Name.LocalName] = a.Value;
                e.ItemInstances.Add(instance);
            }
            return e;
        }
    }
}

namespace Bentley.ECObjects.Schema
{
    public interface IECProperty
    {
        string Name { get; }
    }

    public interface IECClass
    {
        string Name { get; }
        bool HasBaseClasses { get; }
        bool IsDisplayLabelDefined { get; }
        IEnumerable<IECProperty> Properties(bool includeBaseProperties);
    }
}

namespace Bentley.ECObjects.Instance
{
    public interface IECPropertyValue
    {
        object NativeValue { get; }
    }

    public interface IECInstance
    {
        IECClass ClassDefinition { get; }
        IECPropertyValue FindPropertyValue(string propertyName);
    }
}

namespace Bentley.DgnPlatformNET.DgnEC
{
    public interface IDgnECInstance : IECInstance
    {
        Element Element { get; }
    }

    /// <summary>
    /// 元素上的一个 ItemType 实例：类名与字符串属性值
    /// </summary>
    public class DgnECInstance : IDgnECInstance, IECClass
    {
        private class Property : IECProperty, IECPropertyValue
        {
            public string Name { get; set; }
            public object NativeValue { get; set; }
        }

        public DgnECInstance(string className, Element element)
        {
            ClassName = className;
            Element = element;
        }

        public string ClassName { get; private set; }
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();
        public Element Element { get; private set; }

        public IECClass ClassDefinition
        {
            get { return this; }
        }

        string IECClass.Name
        {
            get { return ClassName; }
        }

        public bool HasBaseClasses
        {
            get { return false; }
        }

        public bool IsDisplayLabelDefined
        {
            get { return false; }
        }

        public IEnumerable<IECProperty> Properties(bool includeBaseProperties)
        {
            return Values.Keys.Select(k => new Property { Name = k }).ToList();
        }

        /// <summary>
        /// NativeValue is always the stored string in this stub, whatever the property. The
        /// platform gives a value of the property's own type, such as an int or a double.
        /// </summary>
        public IECPropertyValue FindPropertyValue(string propertyName)
        {
            string v;
            return Values.TryGetValue(propertyName, out v) ? new Property { Name = propertyName, NativeValue = v } : null;
        }
    }
}
