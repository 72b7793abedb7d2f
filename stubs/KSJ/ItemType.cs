// Replaces the outside KSJ SDK: the base of item types, attached to elements as item instances on the host stand-in.
using System.Collections.Generic;
using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;

namespace KSJ.SDK.PlatformNET.ItemType
{
    /// <summary>
    /// ItemType 包装：其字符串属性即实例的属性，类名为派生类的名称
    /// </summary>
    public abstract class KSJItemType
    {
        protected KSJItemType(Element element)
        {
            ItemTypeElement = element;
        }

        protected KSJItemType(IDgnECInstance instance)
            : this(instance.Element)
        {
        }

        public Element ItemTypeElement { get; private set; }

        private IEnumerable<System.Reflection.PropertyInfo> ItemProperties
        {
            get { return GetType().GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanRead && p.CanWrite); }
        }

        /// <summary>
        /// 把包装的属性值写到元素上（替换该类的已有实例）
        /// </summary>
        public void Attach()
        {
            var className = GetType().Name;
            ItemTypeElement.ItemInstances.RemoveAll(i => i.ClassName == className);
            var instance = new DgnECInstance(className, ItemTypeElement);
            foreach (var p in ItemProperties)
            {
                var value = (string)p.GetValue(this);
                if (value != null) instance.Values[p.Name] = value;
            }
            ItemTypeElement.ItemInstances.Add(instance);
        }

        /// <summary>
        /// 从元素上该类的实例读出属性值，元素不变
        /// </summary>
        public void Detach()
        {
            var instance = ItemTypeElement.ItemInstances.FirstOrDefault(i => i.ClassName == GetType().Name);
            if (instance == null) return;
            foreach (var p in ItemProperties)
            {
                string value;
                if (instance.Values.TryGetValue(p.Name, out value)) p.SetValue(this, value);
            }
        }

        /// <summary>
        /// 模型中各元素上类 T 的实例
        /// </summary>
        public static List<IDgnECInstance> FindAllInstance<T>(DgnModel model) where T : KSJItemType
        {
            return model.GetGraphicElements().SelectMany(e => e.ItemInstances).Where(i => i.ClassName == typeof(T).Name).Cast<IDgnECInstance>().ToList();
        }
    }
}
