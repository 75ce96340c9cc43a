/*
 * Copies the fields of an XML client record onto the customer card's Contact. The constructor
 * turns the record into nested ExpandoObjects with XmlToDynamic. For each group element under the
 * root, it finds an element of the same name in a mapping document, which is passed in or read
 * from fieldsmap.xml. For each field in that group, it finds an element of the field's name inside
 * the mapping group. The text of that mapping element names the Contact property that SetProperty
 * fills by reflection. All the work happens in the constructor.
 */
using CRM_Types;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace CallView.FORMS.CustomerCard
{
    class FieldsMapper
    {
        XDocument map;

        public FieldsMapper(string phone, string xmlData, CustomerCard customerCard, XDocument coremap = null)
        {
            // Creating the Contact when it is absent gives SetProperty and the final phone
            // assignment an object to write to.
            if (customerCard.ContactUI.CardContact == null)
            {
                customerCard.ContactUI.CardContact = new CRM_Types.Contact();
            }
           
            if (coremap == null)
            {
                // The path is relative, so the file is looked up in the process's current
                // directory, and a missing or malformed file makes the constructor throw.
                using (StreamReader r = new StreamReader("fieldsmap.xml"))
                {
                    map = XDocument.Load(r);
                }
            }
            else
            {
                map = coremap;
            }
            dynamic parentNode = new ExpandoObject();
            XDocument docData = XDocument.Parse(xmlData);
            XmlToDynamic.Parse(parentNode, docData.Elements().First());
            // The XML root becomes a member of parentNode under its own name, so a root not named
            // ResultStatus throws here. A root with only text gives a string, which the as-cast
            // turns into null for the foreach.
            foreach (var q in parentNode.ResultStatus as IDictionary<string, dynamic>)
            {
                // Only children that hold nested elements count as groups, so plain text values
                // and lists of repeated elements are skipped.
                if (q.Value is ExpandoObject)
                {
                    Console.WriteLine("Property Name: " + q.Key);
                    // The search starts at the mapping root and goes depth first, so the result
                    // can be any element of that name, or null.
                    var node = FindNode(map, null, q.Key);
                    if (node != null)
                    {
                        foreach (var m in q.Value as IDictionary<string, dynamic>)
                        {
                            // Each field name is searched only inside the group found above, so
                            // a name used in two groups resolves to its own group's mapping.
                            var attrnode = (XElement)FindNode(map, (XElement)node, m.Key);
                            if (attrnode != null)
                            {
                                var attrname = attrnode.Name.LocalName;
                                if (m.Key == attrname)
                                {
                                    // XElement.Value joins all descendant text, so only a leaf
                                    // mapping element yields a single property name.
                                    if (attrnode.Value != null)
                                    {
                                        Console.WriteLine("Property Name: " + m.Key + " Poperty Value: " + m.Value + " Mapped Property Name: " + attrnode.Value);
                                        // With the map
                                        // <Person><Surname>LastName</Surname></Person> and data
                                        // <Person><Surname> Smith </Surname></Person>, this passes
                                        // "LastName" and the trimmed "Smith".
                                        SetProperty(customerCard, attrnode.Value, m.Value);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
            }
            // The caller's phone number is stored once, after the mapped fields, so it is kept
            // even when no field maps and it overrides a mapped Phonemobile1.
            customerCard.ContactUI.CardContact.Phonemobile1 = phone;
        }
        /// <summary>
        /// Matches the name exactly, case included, against the Contact's runtime properties and
        /// assigns the first match; an unknown name is ignored. The value is not converted, so a
        /// string sent to a non-string property, or an object or list from a nested field, makes
        /// SetValue throw.
        /// </summary>
        private static void SetProperty(CustomerCard customerCard, string contactPropertyName, dynamic value)
        {
            PropertyInfo[] pi = customerCard.ContactUI.CardContact.GetType().GetProperties();
            foreach (PropertyInfo p in pi)
            {
                if (p.Name == contactPropertyName)
                {
                    p.SetValue(customerCard.ContactUI.CardContact, value);
                    break;
                }
            }
        }
        /// <summary>
        /// Returns the first element whose local name equals name, in depth-first document order,
        /// or null. When node is null, the search starts at the document root, which can match only
        /// if it has children. When node is given, that node is tested first and then its
        /// descendants, and leaves can match as well.
        /// </summary>
        public static object FindNode(XDocument xDocument, XElement node, string name)
        {
            if (node == null)
            {
                foreach (var i in xDocument.Elements())
                {
                    if (i.HasElements)
                    {
                        if (i.Name.LocalName == name)
                        {
                            return i;
                        }
                        else
                        {
                            if (i.HasElements)
                            {
                                var i2 = FindNode(xDocument, i, name);
                                if (i2 != null)
                                {
                                    return i2;
                                }
                                continue;
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
            }
            else
            {
                if (node.HasElements)
                {
                    if (node.Name.LocalName == name)
                    {
                        return node;
                    }
                    else
                    {
                        if (node.HasElements)
                        {
                            foreach (var k in node.Elements())
                            {
                                var i = FindNode(xDocument, k, name);
                                if (i!=null)
                                {
                                    return i;
                                }
                            }
                        }
                        else
                        {
                            if (node.Name.LocalName == name)
                            {
                                return node;
                            }
                            else
                            {
                                return null;
                            }
                        }
                    }
                }
                else
                {
                    if (node.Name.LocalName == name)
                    {
                        return node;
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            return null;
        }

    }
}
