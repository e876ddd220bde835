// Stand-in for the docking library (xmlns http://schemas.xceed.com/wpf/xaml/avalondock): the DockingManager
// shows the documents and anchorables of its layout as tabs, again whenever one is shown or hidden;
// XmlLayoutSerializer writes the layout as XML and reads it back, handing each content to LayoutSerializationCallback.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;
using System.Xml.Linq;
using Xceed.Wpf.AvalonDock.Layout;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]

namespace Xceed.Wpf.AvalonDock
{
    [ContentProperty("Layout")]
    public class DockingManager : ContentControl
    {
        LayoutRoot layout;

        public DockingManager()
        {
            // The event is static, so showing or hiding any content, in any layout, rebuilds the
            // tabs of every manager made so far, whereas the library's manager reacts only to
            // changes in its own layout.
            LayoutContent.VisibilityChanged += Refresh;
        }

        public LayoutRoot Layout
        {
            get { return layout; }
            set { layout = value; Refresh(); }
        }

        /// <summary>Shows every visible content of the layout as one tab.</summary>
        public void Refresh()
        {
            // The old tabs let go of the contents, which the new tabs take.
            if (Content is TabControl old)
                foreach (TabItem t in old.Items)
                    t.Content = null;
            var tabs = new TabControl();
            if (layout != null)
                foreach (LayoutContent c in layout.Descendents().OfType<LayoutContent>().Where(c => c.IsVisible))
                    tabs.Items.Add(new TabItem { Header = c.Title, Content = c.Content });
            Content = tabs;
        }
    }
}

namespace Xceed.Wpf.AvalonDock.Layout
{
    [ContentProperty("Children")]
    public abstract class LayoutElement
    {
        public List<object> Children { get; } = new List<object>();
    }

    public class LayoutRoot : LayoutElement { }

    public class LayoutPanel : LayoutElement
    {
        public Orientation Orientation { get; set; }
    }

    public class LayoutDocumentPane : LayoutElement { }

    public class LayoutAnchorablePane : LayoutElement { }

    [ContentProperty("Content")]
    public abstract class LayoutContent
    {
        internal static event System.Action VisibilityChanged;

        public string Title { get; set; }
        public string ContentId { get; set; }
        public object Content { get; set; }
        public bool CanClose { get; set; } = true;
        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// cancelable is ignored and nothing can stop the hide, whereas the library's
        /// LayoutAnchorable.Hide raises a Hiding event whose handler can cancel it when cancelable
        /// is true.
        /// </summary>
        public void Hide(bool cancelable = true)
        {
            IsVisible = false;
            VisibilityChanged?.Invoke();
        }

        public void Show()
        {
            IsVisible = true;
            VisibilityChanged?.Invoke();
        }
    }

    public class LayoutDocument : LayoutContent { }

    public class LayoutAnchorable : LayoutContent { }

    public static class LayoutExtensions
    {
        public static IEnumerable<object> Descendents(this LayoutElement element)
        {
            foreach (object child in element.Children)
            {
                yield return child;
                if (child is LayoutElement e)
                    foreach (object d in e.Descendents())
                        yield return d;
            }
        }
    }
}

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
    public class LayoutSerializationCallbackEventArgs : System.ComponentModel.CancelEventArgs
    {
        public LayoutSerializationCallbackEventArgs(LayoutContent model, object previousContent)
        {
            Model = model;
            Content = previousContent;
        }

        public LayoutContent Model { get; private set; }
        public object Content { get; set; }
    }

    public class XmlLayoutSerializer
    {
        readonly DockingManager manager;

        public event System.EventHandler<LayoutSerializationCallbackEventArgs> LayoutSerializationCallback;

        public XmlLayoutSerializer(DockingManager manager)
        {
            this.manager = manager;
        }

        /// <summary>Writes the layout: one element a part, with the title, ContentId and visibility of each content.</summary>
        public void Serialize(TextWriter writer)
        {
            using (XmlWriter xml = XmlWriter.Create(writer, new XmlWriterSettings { Indent = true }))
            {
                xml.WriteStartElement("LayoutRoot");
                if (manager.Layout != null)
                    Write(xml, manager.Layout);
                xml.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads a layout written by Serialize: each content, with its saved title, ContentId and visibility, is
        /// handed to LayoutSerializationCallback. The manager's layout is left as it is: the handler shows the panes.
        /// </summary>
        public void Deserialize(TextReader reader)
        {
            foreach (XElement e in XDocument.Load(reader).Descendants().Where(x => x.Attribute("ContentId") != null))
            {
                LayoutContent model = e.Name.LocalName == "LayoutDocument" ? new LayoutDocument() : new LayoutAnchorable();
                model.Title = e.Attribute("Title").Value;
                model.ContentId = e.Attribute("ContentId").Value;
                model.IsVisible = bool.Parse(e.Attribute("IsVisible").Value);
                // Cancel and any Content the handler sets are not read back, whereas the library
                // puts that Content into the layout it has loaded.
                LayoutSerializationCallback?.Invoke(this, new LayoutSerializationCallbackEventArgs(model, null));
            }
        }

        static void Write(XmlWriter xml, LayoutElement element)
        {
            foreach (object child in element.Children)
            {
                xml.WriteStartElement(child.GetType().Name);
                if (child is LayoutContent c)
                {
                    xml.WriteAttributeString("Title", c.Title ?? "");
                    xml.WriteAttributeString("ContentId", c.ContentId ?? "");
                    xml.WriteAttributeString("IsVisible", c.IsVisible.ToString());
                }
                else if (child is LayoutElement e)
                    Write(xml, e);
                xml.WriteEndElement();
            }
        }
    }
}
