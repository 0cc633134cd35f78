/*
 * Builds an HTML page listing each class returned by the parser, with its superclass, property
 * names and method names, and saves it to a file. GenerateDoc keeps the parser in a field, writes
 * the markup through an HtmlTextWriter into an in-memory StringWriter, and then writes all of that
 * text to the path in one call.
 */
using System.IO;
using System.Web.UI;

namespace DataFlex
{
    public class DataFlexSourceDoc
    {
        private DataFlexParser dfParser;

        public void GenerateDoc(DataFlexParser dfp, string filePath = @"E:\Playground\foo.htm")
        {
            dfParser = dfp;
            // The markup is built in memory so the file is written only once, after the html and
            // body tags are closed.
            StringWriter writer = new StringWriter();

            using (HtmlTextWriter htmlWriter = new HtmlTextWriter(writer))
            {
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Html);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Body);

                // Items from GetAllClasses that are not DataFlexObject instances produce no
                // output.
                foreach (var classItem in dfParser.GetAllClasses())
                {
                    if (classItem is DataFlexObject)
                    {
                        DataFlexObject dfObject = (classItem as DataFlexObject);

                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.H1);
                        htmlWriter.Write("Class: ");
                        htmlWriter.Write(dfObject.ClassName);
                        htmlWriter.RenderEndTag();

                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.P);
                        htmlWriter.Write("Superclass: ");
                        htmlWriter.Write(dfObject.SuperClassName);
                        htmlWriter.RenderEndTag();


                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.H2);
                        htmlWriter.Write("Properties: ");
                        htmlWriter.RenderEndTag();

                        // Items are scanned twice, once per heading, so all properties come before
                        // all methods. For example, items [Method A, Property B] print B under
                        // Properties and A under Methods.
                        foreach (var item in dfObject.Items)
                        {
                            if (item.ItemType == DataFlexCodeItemType.Property)
                            {
                                DataFlexProperty p = (item as DataFlexProperty);

                                if (p != null)
                                {
                                    // Each name is written as-is, followed by a literal line-break
                                    // tag rather than its own element.
                                    htmlWriter.Write(p.PropertyName + "<br/>");
                                }
                            }
                        }

                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.H2);
                        htmlWriter.Write("Methods: ");
                        htmlWriter.RenderEndTag();

                        foreach (var item in dfObject.Items)
                        {
                            if (item.ItemType == DataFlexCodeItemType.Method)
                            {
                                DataFlexMethod m = (item as DataFlexMethod);

                                if (m != null)
                                {
                                    htmlWriter.Write(m.MethodName + "<br/>");
                                }
                            }
                        }
                    }
                }

                // These close body and then html, in the reverse of the order they were opened.
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();
            }
            // Any existing file at this path is replaced.
            File.WriteAllText(filePath, writer.ToString());
        }
    }
}
