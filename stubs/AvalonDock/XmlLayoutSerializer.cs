// Stand-in for AvalonDock's XmlLayoutSerializer (package Dirkster.AvalonDock, not served): writes the
// anchorables of a DockingManager (content id, hidden flag taken from the content's IsVisible) to an
// XML file and restores them, asking the callback to match each restored entry to its content and
// setting that content's IsVisible from the hidden flag.
using System.Xml.Linq;
using AvalonDock.Layout;

namespace AvalonDock.Layout.Serialization
{
    public class LayoutSerializationCallbackEventArgs : EventArgs
    {
        public LayoutSerializationCallbackEventArgs(LayoutContent model, object previousContent)
        {
            Model = model;
            Content = previousContent;
        }

        public LayoutContent Model { get; }

        public object Content { get; set; }

        public bool Cancel { get; set; }
    }

    public class XmlLayoutSerializer
    {
        public XmlLayoutSerializer(DockingManager manager)
        {
            Manager = manager;
        }

        public DockingManager Manager { get; }

        public event EventHandler<LayoutSerializationCallbackEventArgs> LayoutSerializationCallback;

        public void Serialize(string filepath)
        {
            // Only anchorables are written, with no panels, sizes, documents or floating windows,
            // unlike AvalonDock, which saves the whole layout tree.
            var root = new XElement("LayoutRoot",
                Manager.Layout.Anchorables.Select(a => new XElement("LayoutAnchorable",
                    new XAttribute("ContentId", a.ContentId ?? string.Empty),
                    new XAttribute("IsHidden", a.Content is { } content ? DockingManager.ReadBool(content, "IsVisible") == false : a.IsHidden))));
            root.Save(filepath);
        }

        public void Deserialize(string filepath)
        {
            var root = XElement.Load(filepath);
            var restored = new List<LayoutAnchorable>();
            foreach (var element in root.Elements())
            {
                LayoutContent model = element.Name.LocalName == "LayoutDocument" ? new LayoutDocument() : new LayoutAnchorable();
                model.ContentId = (string)element.Attribute("ContentId");
                model.IsHidden = (bool?)element.Attribute("IsHidden") ?? false;
                var previous = Manager.Layout.Anchorables.FirstOrDefault(a => a.ContentId == model.ContentId)?.Content
                               ?? Manager.AnchorablesSource?.Cast<object>().FirstOrDefault(i => DockingManager.ReadContentId(i) == model.ContentId);
                var args = new LayoutSerializationCallbackEventArgs(model, previous);
                LayoutSerializationCallback?.Invoke(this, args);
                // A LayoutDocument entry is shown to the callback but then dropped, so no document
                // is restored, unlike AvalonDock, which restores documents as well.
                if (args.Cancel || model is not LayoutAnchorable anchorable)
                    continue;
                anchorable.Content = args.Content;
                if (args.Content != null)
                    DockingManager.WriteBool(args.Content, "IsVisible", !anchorable.IsHidden);
                restored.Add(anchorable);
            }

            Manager.Layout.Anchorables.Clear();
            foreach (var anchorable in restored)
                Manager.Layout.Anchorables.Add(anchorable);
            Manager.UpdateContents();
        }
    }
}
