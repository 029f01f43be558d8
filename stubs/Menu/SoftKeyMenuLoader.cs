// Stand-in for the navigation-suite shell's soft-key menu: reads an application's menu definition
// (e.g. SounderMenu.xml) and builds its SoftKeyMenu, binding each button event to the delegate at
// the position the definition names in the application's delegate list.
//
// Format:
//   <menu>
//     <panel name="MainPanel">
//       <button name="btnAuto" text="Mode" type="Enumerated" changed="1">
//         <child text="Manual" data="Manual"/> ...
//       </button>
//       <button ref="btnNoiseFilter"/>   (the same button, also shown in this panel)
//     </panel> ...
//   </menu>
// Event attributes hold positions in the delegate list: changed (MultiChangedEventHandler),
// clicked (MultiClickedEventHandler, raised when a popup opens), valueChanged
// (ValueChangedEventHandler), ok, cancel, autoClose (EventHandler). Up/down buttons may have
// zero="true"; slider buttons need min and max.
// Anything wrong (unknown name, missing or extra binding, a delegate of the wrong type, a delegate
// bound by no button) throws at once, naming the button and the position.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Torrimex.Navsuite.Common.UI
{
  internal static class SoftKeyMenuLoader
  {
    private const string Changed = "changed";
    private const string Clicked = "clicked";
    private const string ValueChanged = "valueChanged";
    private const string Ok = "ok";
    private const string Cancel = "cancel";
    private const string AutoClose = "autoClose";

    private sealed class Binding
    {
      public string Where;
      public string Attribute;
    }

    public static SoftKeyMenu Load(string path, IList delegates)
    {
      if (delegates == null)
      {
        throw new ArgumentNullException("delegates");
      }

      XmlDocument document = new XmlDocument();
      try
      {
        document.Load(path);
      }
      catch (XmlException ex)
      {
        throw new InvalidOperationException(string.Format("The menu definition '{0}' is not valid XML: {1}", path, ex.Message), ex);
      }

      string file = System.IO.Path.GetFileName(path);
      XmlElement root = document.DocumentElement;
      if (root == null || root.Name != "menu")
      {
        throw Fail(file, "the root element must be <menu>");
      }

      List<Binding>[] bindings = new List<Binding>[delegates.Count];
      for (int i = 0; i < bindings.Length; i++)
      {
        bindings[i] = new List<Binding>();
      }

      Dictionary<string, List<MultiButton>> panels = new Dictionary<string, List<MultiButton>>();
      Dictionary<string, MultiButton> buttons = new Dictionary<string, MultiButton>();
      List<KeyValuePair<string, XmlElement>> references = new List<KeyValuePair<string, XmlElement>>();

      foreach (XmlElement panelElement in Elements(root, file, "panel"))
      {
        CheckAttributes(panelElement, file, "panel", "name");
        string panelName = Required(panelElement, file, "panel", "name");
        if (panels.ContainsKey(panelName))
        {
          throw Fail(file, "panel '" + panelName + "' is defined twice");
        }
        List<MultiButton> panelButtons = new List<MultiButton>();
        panels.Add(panelName, panelButtons);

        foreach (XmlElement buttonElement in Elements(panelElement, file, "button"))
        {
          if (buttonElement.HasAttribute("ref"))
          {
            CheckAttributes(buttonElement, file, "button in panel '" + panelName + "' with ref", "ref");
            panelButtons.Add(null);
            references.Add(new KeyValuePair<string, XmlElement>(panelName, buttonElement));
            continue;
          }
          MultiButton button = ReadButton(buttonElement, file, panelName, delegates, bindings);
          if (buttons.ContainsKey(button.Name))
          {
            throw Fail(file, "button '" + button.Name + "' is defined twice (use <button ref=\"...\"/> to show it in another panel)");
          }
          buttons.Add(button.Name, button);
          panelButtons.Add(button);
        }
      }

      // references: the same button shown in another panel, in place of the <button ref>
      foreach (KeyValuePair<string, XmlElement> reference in references)
      {
        string name = reference.Value.GetAttribute("ref");
        MultiButton button;
        if (!buttons.TryGetValue(name, out button))
        {
          throw Fail(file, "panel '" + reference.Key + "' refers to button '" + name + "', which is not defined");
        }
        List<MultiButton> panelButtons = panels[reference.Key];
        if (panelButtons.Contains(button))
        {
          throw Fail(file, "panel '" + reference.Key + "' shows button '" + name + "' twice");
        }
        panelButtons[panelButtons.IndexOf(null)] = button;
      }

      if (!panels.ContainsKey("MainPanel"))
      {
        throw Fail(file, "there is no panel 'MainPanel', where the menu starts");
      }

      for (int i = 0; i < bindings.Length; i++)
      {
        if (bindings[i].Count == 0)
        {
          throw Fail(file, string.Format("delegate {0} ({1}) is bound by no button", i, Describe(delegates[i])));
        }
      }

      return new SoftKeyMenu(panels);
    }

    private static MultiButton ReadButton(XmlElement element, string file, string panelName, IList delegates,
                                          List<Binding>[] bindings)
    {
      CheckAttributes(element, file, "button in panel '" + panelName + "'",
                      "name", "text", "type", "zero", "min", "max",
                      Changed, Clicked, ValueChanged, Ok, Cancel, AutoClose);
      string name = Required(element, file, "button in panel '" + panelName + "'", "name");
      string where = panelName + "/" + name;
      string text = Required(element, file, "button '" + where + "'", "text");
      string typeName = Required(element, file, "button '" + where + "'", "type");

      ButtonType type;
      if (!Enum.IsDefined(typeof(ButtonType), typeName))
      {
        throw Fail(file, string.Format("button '{0}' has unknown type '{1}' (one of: {2})", where, typeName,
                                       string.Join(", ", Enum.GetNames(typeof(ButtonType)))));
      }
      type = (ButtonType)Enum.Parse(typeof(ButtonType), typeName);

      // which events each kind of button has: required, optional
      string[] required;
      string[] optional;
      bool hasChildren = false;
      switch (type)
      {
        case ButtonType.Enumerated:
          required = new[] { Changed };
          optional = new string[0];
          hasChildren = true;
          break;
        case ButtonType.Navigation:
          required = new[] { Changed };
          optional = new string[0];
          break;
        case ButtonType.AdjustableWithUpDown:
          required = new[] { Changed, Ok, Cancel };
          optional = new[] { Clicked, "zero" };
          break;
        case ButtonType.EnumeratedWithUpDown:
          required = new[] { Changed };
          optional = new[] { Clicked, Ok, Cancel, "zero" };
          hasChildren = true;
          break;
        default: // AdjustableWithSlider
          required = new[] { Changed, ValueChanged, Cancel, AutoClose, "min", "max" };
          optional = new[] { Clicked };
          break;
      }
      foreach (string attribute in new[] { Changed, Clicked, ValueChanged, Ok, Cancel, AutoClose, "zero", "min", "max" })
      {
        bool present = element.HasAttribute(attribute);
        if (Array.IndexOf(required, attribute) >= 0 && !present)
        {
          throw Fail(file, string.Format("button '{0}' of type {1} needs the attribute '{2}'", where, type, attribute));
        }
        if (present && Array.IndexOf(required, attribute) < 0 && Array.IndexOf(optional, attribute) < 0)
        {
          throw Fail(file, string.Format("button '{0}' of type {1} cannot have the attribute '{2}'", where, type, attribute));
        }
      }

      List<MultiButtonTemplate> children = new List<MultiButtonTemplate>();
      foreach (XmlElement childElement in Elements(element, file, "child"))
      {
        if (!hasChildren)
        {
          throw Fail(file, string.Format("button '{0}' of type {1} cannot have children", where, type));
        }
        CheckAttributes(childElement, file, "child of button '" + where + "'", "text", "data");
        children.Add(new MultiButtonTemplate(Required(childElement, file, "child of button '" + where + "'", "text"),
                                             Required(childElement, file, "child of button '" + where + "'", "data")));
      }
      if (hasChildren && children.Count == 0)
      {
        throw Fail(file, string.Format("button '{0}' of type {1} needs at least one <child>", where, type));
      }

      int min = 0;
      int max = 0;
      if (type == ButtonType.AdjustableWithSlider)
      {
        min = Integer(element, file, where, "min");
        max = Integer(element, file, where, "max");
        if (min >= max)
        {
          throw Fail(file, string.Format("button '{0}' has min {1} not below max {2}", where, min, max));
        }
      }

      MultiButton button = new MultiButton(name, text, type, children, min, max);
      button.PanelName = panelName;
      if (element.HasAttribute("zero"))
      {
        string zero = element.GetAttribute("zero");
        if (zero != "true" && zero != "false")
        {
          throw Fail(file, string.Format("button '{0}' has zero=\"{1}\"; use true or false", where, zero));
        }
        button.HasZero = zero == "true";
      }

      button.ChangedHandler = Resolve<MultiChangedEventHandler>(element, file, where, Changed, delegates, bindings);
      button.ClickedHandler = Resolve<MultiClickedEventHandler>(element, file, where, Clicked, delegates, bindings);
      button.ValueChangedHandler = Resolve<ValueChangedEventHandler>(element, file, where, ValueChanged, delegates, bindings);
      button.OkHandler = Resolve<EventHandler>(element, file, where, Ok, delegates, bindings);
      button.CancelHandler = Resolve<EventHandler>(element, file, where, Cancel, delegates, bindings);
      button.AutoCloseHandler = Resolve<EventHandler>(element, file, where, AutoClose, delegates, bindings);
      return button;
    }

    /// <summary>
    /// The delegate at the position the attribute names, which must be of the type the event
    /// raises; null when the button does not have the attribute.
    /// </summary>
    private static T Resolve<T>(XmlElement element, string file, string where, string attribute, IList delegates,
                                List<Binding>[] bindings) where T : class
    {
      if (!element.HasAttribute(attribute))
      {
        return null;
      }
      int position = Integer(element, file, where, attribute);
      if (position < 0 || position >= delegates.Count)
      {
        throw Fail(file, string.Format("button '{0}' binds {1}={2}, but the delegate list has positions 0 to {3}",
                                       where, attribute, position, delegates.Count - 1));
      }
      T handler = delegates[position] as T;
      if (handler == null)
      {
        throw Fail(file, string.Format("button '{0}' binds {1}={2}, which needs a {3}, but delegate {2} is {4}",
                                       where, attribute, position, typeof(T).Name, Describe(delegates[position])));
      }
      bindings[position].Add(new Binding { Where = where, Attribute = attribute });
      return handler;
    }

    private static string Describe(object item)
    {
      Delegate handler = item as Delegate;
      if (handler == null)
      {
        return item == null ? "null" : item.GetType().Name;
      }
      return handler.GetType().Name + " " + handler.Method.Name;
    }

    private static IEnumerable<XmlElement> Elements(XmlElement parent, string file, string name)
    {
      foreach (XmlNode node in parent.ChildNodes)
      {
        if (node.NodeType == XmlNodeType.Comment || node.NodeType == XmlNodeType.Whitespace ||
            node.NodeType == XmlNodeType.SignificantWhitespace)
        {
          continue;
        }
        XmlElement element = node as XmlElement;
        if (element == null || element.Name != name)
        {
          throw Fail(file, string.Format("<{0}> may only hold <{1}>, not '{2}'", parent.Name, name, node.Name));
        }
        yield return element;
      }
    }

    private static void CheckAttributes(XmlElement element, string file, string what, params string[] allowed)
    {
      foreach (XmlAttribute attribute in element.Attributes)
      {
        if (Array.IndexOf(allowed, attribute.Name) < 0)
        {
          throw Fail(file, string.Format("{0} has the unknown attribute '{1}'", what, attribute.Name));
        }
      }
    }

    private static string Required(XmlElement element, string file, string what, string attribute)
    {
      string value = element.GetAttribute(attribute);
      if (string.IsNullOrEmpty(value))
      {
        throw Fail(file, string.Format("{0} needs the attribute '{1}'", what, attribute));
      }
      return value;
    }

    private static int Integer(XmlElement element, string file, string where, string attribute)
    {
      int value;
      string text = element.GetAttribute(attribute);
      if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
      {
        throw Fail(file, string.Format("button '{0}' has {1}=\"{2}\", which is not a number", where, attribute, text));
      }
      return value;
    }

    private static Exception Fail(string file, string message)
    {
      return new InvalidOperationException(file + ": " + message);
    }
  }
}
