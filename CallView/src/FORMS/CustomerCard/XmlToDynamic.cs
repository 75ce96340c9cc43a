/*
 * Converts an XML element tree into nested ExpandoObjects, lists and trimmed strings, addressed by
 * element name. Parse adds one member per element to the parent it is given. AddProperty either
 * sets a named member on an ExpandoObject or appends to a list, and that is how repeated elements
 * collect in order.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Xml.Linq;

namespace CallView.FORMS.CustomerCard
{
    public class XmlToDynamic
    {
        /// <summary>
        /// A leaf becomes its trimmed text and loses its attributes. If the first child's name
        /// occurs more than once, the element becomes an object with a single member named after
        /// that child, holding all children in order; its attributes are dropped too. Any other
        /// element keeps its attributes as strings and its children as members.
        /// </summary>
        public static void Parse(dynamic parent, XElement node)
        {
            if (node.HasElements)
            {
                if (node.Elements(node.Elements().First().Name.LocalName).Count() > 1)
                {
                    dynamic item = new ExpandoObject();
                    List<dynamic> list = new List<dynamic>();

                    foreach (var element in node.Elements())
                    {
                        // Passing the list makes AddProperty append each child's value without its
                        // name. For example, <Item>a</Item><Item>b</Item> give the list "a", "b".
                        Parse(list, element);
                    }

                    AddProperty(item, node.Elements().First().Name.LocalName, list);
                    // XName.ToString gives "{namespace}name" for a namespaced element, while the
                    // list member in the line above uses only the local name.
                    AddProperty(parent, node.Name.ToString(), item);
                }
                else
                {
                    var exo = new ExpandoObject();

                    foreach (var attribute in node.Attributes())
                    {
                        // An attribute and a child element with the same name share one member,
                        // and the child, which is added later, overwrites the attribute.
                        AddProperty(exo, attribute.Name.ToString(), attribute.Value.Trim());
                    }

                    foreach (var element in node.Elements())
                    {
                        // Children that share a name are gathered, in order, into one list under
                        // that name, so none overwrites another.
                        if (node.Elements(element.Name).Count() > 1)
                        {
                            if (!element.ElementsBeforeSelf(element.Name).Any())
                            {
                                AddProperty(exo, element.Name.ToString(), new List<dynamic>());
                            }
                            Parse(((IDictionary<String, dynamic>)exo)[element.Name.ToString()], element);
                        }
                        else
                        {
                            Parse(exo, element);
                        }
                    }

                    AddProperty(parent, node.Name.ToString(), exo);
                }
            }
            else
            {
                    AddProperty(parent, node.Name.ToString(), node.Value.Trim());               
            }
        }

        /// <summary>
        /// Setting through the indexer means a later value with the same name replaces an earlier
        /// one.
        /// </summary>
        private static void AddProperty(dynamic parent, string name, dynamic value)
        {
            if (parent is List<dynamic>)
            {
                (parent as List<dynamic>).Add(value);
            }
            else
            {
                (parent as IDictionary<String, dynamic>)[name] = value;
            }
        }
    }
}
