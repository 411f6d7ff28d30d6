/*
 * Builds an XML cache of one module's chapter tree and its published media from the database and
 * writes it under a relative dbcache folder. SaveGlobalChache is the entry point. It reads the
 * module's top-level chapters and writes each one, with its direct subchapters, into
 * globalcache.xml. For each subchapter it also builds a separate document holding that subchapter,
 * every chapter below it and their media elements, and saves it as the subchapter's chapter_id
 * plus .xml. The helper methods all create nodes through the subDoc field, so subDoc must point to
 * the current subchapter's document before they run.
 */
using PrivaZo.Classes;
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Windows;
using System.Collections;
using System.Data.Entity; // To get Database
using System.Collections.Generic;
using Conversive.PHPSerializationLibrary;

namespace PrivaZo.Classes
{
    class DBCache
    {
        // Private DB Object 
        MyDatabase db = new MyDatabase();
        /// <summary>
        /// The global document is filled in place. XmlDocument allows only one declaration and one
        /// root element, so a second SaveGlobalChache call on the same instance throws when it
        /// appends them again.
        /// </summary>
        private System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
        /// <summary>
        /// Document of the subchapter being written, replaced for each subchapter. Every helper
        /// creates its nodes from it, because AppendChild rejects a node created by another
        /// XmlDocument.
        /// </summary>
        private XmlDocument subDoc;
        private List<Dictionary<string, string>> lMediaTypes;

        public DBCache() { }

        /// <summary>
        /// Writes globalcache.xml and one file per subchapter. The folder path is relative, so it
        /// resolves against the process's current directory.
        /// </summary>
        public void SaveGlobalChache()
        {
            String szSQL = "SELECT * FROM media_types WHERE type is not null";
            lMediaTypes = db.Execute(szSQL);

            XmlNode docNode = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(docNode);

            XmlNode rootNode = doc.CreateElement("root");
            doc.AppendChild(rootNode);

            // check fi the dbcache exists
            CreateIfMissing(@"dbcache");

            // Top-level chapters of the single module id fixed in getChapterList, in chapter sort
            // order.
            List<Dictionary<String, String>> lchapterlist = getChapterList();

            for (int i = 0; i < lchapterlist.Count; i++)
            {
                var chapter = lchapterlist[i];

                XmlNode node = doc.CreateElement("chapter");
                XmlAttribute chapterIconAttr = doc.CreateAttribute("icon");
                // For example, an image value of abc gives /images/licensed/abc.png.
                chapterIconAttr.Value = "/images/licensed/" + chapter["image"] + ".png";
                XmlAttribute chapterCaptionAtt = doc.CreateAttribute("caption");
                chapterCaptionAtt.Value = chapter["caption"];
                XmlAttribute chapterModuleAttr = doc.CreateAttribute("module_id");
                chapterModuleAttr.Value = chapter["module_id"];
                XmlAttribute chapterChapterAttr = doc.CreateAttribute("chapter_id");
                chapterChapterAttr.Value = chapter["chapter_id"];
                XmlAttribute chapterColorAttr = doc.CreateAttribute("color");
                chapterColorAttr.Value = chapter["color"];
                node.Attributes.Append(chapterModuleAttr);
                node.Attributes.Append(chapterChapterAttr);
                node.Attributes.Append(chapterIconAttr);
                node.Attributes.Append(chapterCaptionAtt);
                node.Attributes.Append(chapterColorAttr);

                // Only direct children go into globalcache.xml; deeper levels appear only in the
                // per-subchapter files.
                List<Dictionary<String, String>> lsubchapterlist = getSubChapterList(chapter["chapter_id"]);
                for (int a = 0; a < lsubchapterlist.Count; a++)
                {
                    var subchapter = lsubchapterlist[a];

                    // This node gets no icon attribute, only module, chapter, caption and color.
                    XmlNode subnode = doc.CreateElement("chapter");
                    XmlAttribute subchapterModuleAttr = doc.CreateAttribute("module_id");
                    subchapterModuleAttr.Value = subchapter["module_id"];
                    XmlAttribute subchapterChapterAttr = doc.CreateAttribute("chapter_id");
                    subchapterChapterAttr.Value = subchapter["chapter_id"];
                    XmlAttribute subchapterCaptioAttr = doc.CreateAttribute("caption");
                    // For example, sort_long 3.2 and title Intro give the caption 3.2. Intro.
                    subchapterCaptioAttr.Value = subchapter["sort_long"] + ". " + subchapter["title"];
                    XmlAttribute subchapterColorAttr = doc.CreateAttribute("color");
                    subchapterColorAttr.Value = subchapter["color"];
                    subnode.Attributes.Append(subchapterModuleAttr);
                    subnode.Attributes.Append(subchapterChapterAttr);
                    subnode.Attributes.Append(subchapterCaptioAttr);
                    subnode.Attributes.Append(subchapterColorAttr);
                    node.AppendChild(subnode);

                    // A fresh document per subchapter. It must be assigned before
                    // generateMediaElements and generateSubChaptersAndMediaElements run, because
                    // they create their nodes through subDoc.
                    this.subDoc = new XmlDocument();
                    XmlNode subdocNode = subDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                    subDoc.AppendChild(subdocNode);
                    XmlNode subRootNode = subDoc.CreateElement("root");
                    subDoc.AppendChild(subRootNode);

                    // ImportNode copies the attribute-only subnode into subDoc. Media are added to
                    // the copy only, so globalcache.xml keeps the subchapter without media.
                    XmlNode newsubNode = subDoc.ImportNode(subnode, true);
                    subRootNode.AppendChild(newsubNode);
                    generateMediaElements(subchapter["chapter_id"], ref newsubNode);
                    // Descendant chapters are appended to the root as siblings, not nested under
                    // newsubNode.
                    generateSubChaptersAndMediaElements(subchapter["chapter_id"], ref subRootNode);

                    // Here we have all CHAPTERS and their Media inside the 
                    // Subchapter_id/XML and save that to dbcache - ALL CHAPTERS
                    subDoc.Save(@"dbcache/" + subchapter["chapter_id"] + ".xml");
                }
                rootNode.AppendChild(node);
            }

            doc.Save(@"dbcache/globalcache.xml");
        }
        /// <summary>
        /// Walks the chapters below parentChapterID depth first and appends each descendant as a
        /// sibling under node, right after the descendants of the chapter before it, with that
        /// chapter's media nested inside it. For example, if S has children A then C and A has
        /// child B, the root ends up holding S, A, B, C in that order.
        /// </summary>
        private void generateSubChaptersAndMediaElements(String parentChapterID, ref XmlNode node)
        {
            List<Dictionary<String, String>> lchapterlist = getSubChapterList(parentChapterID);
            // A chapter without children ends the recursion here.
            if (lchapterlist.Count == 0) return;

            for (int i = 0; i < lchapterlist.Count; i++)
            {
                var chapter = lchapterlist[i];

                XmlNode chapternode = subDoc.CreateElement("chapter");
                XmlAttribute chapterIconAttr = subDoc.CreateAttribute("icon");
                chapterIconAttr.Value = "/images/licensed/" + chapter["image"] + ".png";
                XmlAttribute chapterCaptionAtt = subDoc.CreateAttribute("caption");
                chapterCaptionAtt.Value = chapter["sort_long"] + ". " + chapter["title"];
                XmlAttribute chapterModuleAttr = subDoc.CreateAttribute("module_id");
                chapterModuleAttr.Value = chapter["module_id"];
                XmlAttribute chapterChapterAttr = subDoc.CreateAttribute("chapter_id");
                chapterChapterAttr.Value = chapter["chapter_id"];
                XmlAttribute chapterColorAttr = subDoc.CreateAttribute("color");
                chapterColorAttr.Value = chapter["color"];

                chapternode.Attributes.Append(chapterModuleAttr);
                chapternode.Attributes.Append(chapterChapterAttr);
                chapternode.Attributes.Append(chapterIconAttr);
                chapternode.Attributes.Append(chapterCaptionAtt);
                chapternode.Attributes.Append(chapterColorAttr);
                node.AppendChild(chapternode);

                generateMediaElements(chapter["chapter_id"], ref chapternode);
                // Passing node rather than chapternode is what keeps the output flat.
                generateSubChaptersAndMediaElements(chapter["chapter_id"], ref node);
            }
        }

        /// <summary>
        /// Appends one media_element node per matching element of chapter parentid, in me.sort
        /// order. Elements tied to a primary are nested beneath that primary by
        /// generateRelatedElements, not listed here.
        /// </summary>
        private void generateMediaElements(String parentid, ref XmlNode node)
        {
            String szSQL = "SELECT * FROM media_types WHERE type is not null";
            List<Dictionary<String, String>> lMediaTypes = db.Execute(szSQL);

            // The subquery takes the highest minor of each element's highest major, i.e. its
            // newest version; rows tied to a primary element are left out here and added by
            // generateRelatedElements.
            szSQL = @"SELECT me.*, mev.* FROM media_elements as me " +
                    "JOIN media_element_versions as mev ON me.id = mev.media_element_id " +
                    "JOIN(SELECT v.major, MAX(v.minor) as minor, v.media_element_id FROM media_element_versions AS v " +
                    "WHERE v.major = (SELECT MAX(major) FROM media_element_versions WHERE media_element_id = v.media_element_id) " +
                    "GROUP BY v.media_element_id) AS c ON me.id = c.media_element_id " +
                    "AND mev. major = c.major AND mev.minor = c.minor " +
                    "WHERE me.chapter_id = '" + EscapeSqlValue(parentid) + "' AND (mev.related_primary_id='' OR mev.related_primary_id IS NULL) " +
                    "AND me.is_deactivated=0 AND me.is_deleted=0 " +
                    "AND me.is_hidden=0 AND me.is_queued_for_creation=0 " +
                    "AND me.is_queued_for_deletion=0 AND mev.is_published=1 " +
                    "ORDER BY me.sort";

             // Each row maps column names to string values. Language columns are read as a base
             // name plus Globals.langID; with langID de, for example, title_de is used.
             List<Dictionary<String, String>> lmedia = db.Execute(szSQL);

            for (int i = 0; i < lmedia.Count; i++)
            {
                var card = lmedia[i];

                string typ = "image";
                // A media_type_id that matches no media_types row leaves typ as image.
                var foundItem = lMediaTypes.Find(d => d["id"] == card["media_type_id"]);
                if (foundItem != null)
                    typ = foundItem["type"];

                XmlNode childnode = subDoc.CreateElement("media_element");
                XmlAttribute idAttr = subDoc.CreateAttribute("id");
                idAttr.Value = card["media_element_id"];
                XmlAttribute captionAttr = subDoc.CreateAttribute("caption");
                captionAttr.Value = card["title_" + Globals.langID];
                XmlAttribute typAttr = subDoc.CreateAttribute("type");
                typAttr.Value = typ;
                XmlAttribute prwimgAttr = subDoc.CreateAttribute("previewimage");
                prwimgAttr.Value = card["preview_image_" + Globals.langID];
                XmlAttribute fullimgAttr = subDoc.CreateAttribute("fullimage");
                // The file path for the current language; when empty, the first collection item's
                // file_path is used instead.
                if (card["file_path_" + Globals.langID] != "")
                    fullimgAttr.Value = card["file_path_" + Globals.langID];
                else
                {
                    Serializer serializer = new Serializer();
                    // The collection column holds a PHP-serialized array, and the first item's
                    // file_path is used. Any failure, such as an empty value, a result that isn't
                    // a list, or a missing file_path key, lands in the catch and leaves fullimage
                    // empty.
                    try
                    {
                        ArrayList phpData = (ArrayList)serializer.Deserialize(card["collection_items_" + Globals.langID]);
                        Hashtable tableMaterialItem = (Hashtable)phpData[0];
                        fullimgAttr.Value = tableMaterialItem["file_path"].ToString();
                    }
                    catch
                    {
                        fullimgAttr.Value = "";
                    }
                }

                XmlAttribute priXAttr = subDoc.CreateAttribute("isprimary");
                // Related elements are appended as children before the attributes are set. The
                // flag is 1 when at least one related element exists; otherwise it falls back to
                // the is_primary column, so no related rows with is_primary 1 still gives 1.
                priXAttr.Value = generateRelatedElements(card["media_element_id"], ref childnode, lMediaTypes) ? "1" : "0";
                if (priXAttr.Value == "0" && card["is_primary"] == "1")
                    priXAttr.Value = "1";

                XmlAttribute serXAttr = subDoc.CreateAttribute("isserialized");
                // 1 only when the collection deserializes to more than one item; see
                // isCardSerialized.
                serXAttr.Value = isCardSerialized(card["collection_items_" + Globals.langID], card["collection_items_" + Globals.langID]) ? "1" : "0";

                childnode.Attributes.Append(idAttr);
                childnode.Attributes.Append(captionAttr);
                childnode.Attributes.Append(typAttr);
                childnode.Attributes.Append(prwimgAttr);
                childnode.Attributes.Append(fullimgAttr);
                childnode.Attributes.Append(priXAttr);
                childnode.Attributes.Append(serXAttr);

                node.AppendChild(childnode);
            }
        }

        /// <summary>
        /// Appends the newest version of every element whose related_primary_id equals parentid
        /// under node, using the same version subquery as generateMediaElements. Returns whether
        /// any were found.
        /// </summary>
        private bool generateRelatedElements(String parentid, ref XmlNode node, List<Dictionary<String, String>> lMediaTypes)
        {
            String szSQL = @"SELECT mev.*, me.media_type_id FROM media_element_versions AS mev " +
                            " JOIN media_elements AS me ON me.id=mev.media_element_id " +
                            " JOIN(SELECT v.major, MAX(v.minor) as minor, v.media_element_id FROM media_element_versions AS v " +
                                "WHERE v.major = (SELECT MAX(major) FROM media_element_versions WHERE media_element_id = v.media_element_id) " +
                                "GROUP BY v.media_element_id) AS c " +
                            " ON c.media_element_id = mev.media_element_id AND mev.major = c.major AND mev.minor = c.minor " +
                            "WHERE related_primary_id = '" + EscapeSqlValue(parentid) + "'";

             List<Dictionary<String, String>> lmedia = db.Execute(szSQL);

            // Returning false here tells the caller to use the element's own is_primary column.
            if (lmedia.Count == 0) return false;

            for (int i = 0; i < lmedia.Count; i++)
            {
                var card = lmedia[i];

                string typ = "image";
                var foundItem = lMediaTypes.Find(d => d["id"] == card["media_type_id"]);
                if (foundItem != null)
                    typ = foundItem["type"];

                XmlNode childnode = subDoc.CreateElement("media_element");
                XmlAttribute idAttr = subDoc.CreateAttribute("id");
                idAttr.Value = card["media_element_id"];
                XmlAttribute captionAttr = subDoc.CreateAttribute("caption");
                captionAttr.Value = card["title_" + Globals.langID];
                XmlAttribute typAttr = subDoc.CreateAttribute("type");
                typAttr.Value = typ;
                XmlAttribute prwimgAttr = subDoc.CreateAttribute("previewimage");
                prwimgAttr.Value = card["preview_image_" + Globals.langID];
                XmlAttribute fullimgAttr = subDoc.CreateAttribute("fullimage");
                if (card["file_path_" + Globals.langID] != "")
                    fullimgAttr.Value = card["file_path_" + Globals.langID];
                else
                {
                    Serializer serializer = new Serializer();
                    try
                    {
                        ArrayList phpData = (ArrayList)serializer.Deserialize(card["collection_items_" + Globals.langID]);
                        Hashtable tableMaterialItem = (Hashtable)phpData[0];
                        fullimgAttr.Value = tableMaterialItem["file_path"].ToString();
                    }
                    catch
                    {
                        fullimgAttr.Value = "";
                    }
                }

                // Related elements get no isprimary attribute, only isserialized.
                XmlAttribute serXAttr = subDoc.CreateAttribute("isserialized");
                serXAttr.Value = isCardSerialized(card["collection_items_" + Globals.langID], card["collection_items_" + Globals.langID]) ? "1" : "0";

                childnode.Attributes.Append(idAttr);
                childnode.Attributes.Append(captionAttr);
                childnode.Attributes.Append(typAttr);
                childnode.Attributes.Append(prwimgAttr);
                childnode.Attributes.Append(fullimgAttr);
                childnode.Attributes.Append(serXAttr);
                node.AppendChild(childnode);
            }

            return true;
        }
        /// <summary>
        /// Returns true when sArray deserializes to a list of more than one item: three collection
        /// entries give true and one gives false. Empty input gives false. If sArray fails to
        /// deserialize or isn't a list, sAltArray is checked the same way.
        /// </summary>
        private bool isCardSerialized(String sArray, String sAltArray)
        {
            if (sArray == "") return false;

            Serializer serializer = new Serializer();

            ArrayList phpData;
            try
            {
                phpData = (ArrayList)serializer.Deserialize(sArray);
            }
            catch
            {
                if (sAltArray == "") return false;
                return isSAltArraySerialized(sAltArray);
            }

            if (phpData.Count > 1)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Applies the same more-than-one-item rule to the fallback string. Any deserialization or
        /// cast failure gives false.
        /// </summary>
        private bool isSAltArraySerialized(String sAltArray)
        {
            Serializer serializer = new Serializer();
            ArrayList phpData;
            try
            {
                phpData = (ArrayList)serializer.Deserialize(sAltArray);
            }
            catch
            {
                return false;
            }
            if (phpData.Count > 1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Top-level chapters (no parent_id) of one fixed module, leaving out rows where fes is
        /// set, ordered by sort.
        /// </summary>
        private List<Dictionary<String, String>> getChapterList()
        {
            return db.Execute("SELECT m.image, m.caption, m.id as module_id, c.id as chapter_id, c.color " +
                                            "FROM modules m INNER JOIN chapters c ON m.id=c.module_id " +
                                            "WHERE c.parent_id IS NULL AND m.id='e8078e21-f0a1-4f8c-812e-64af8f5a79c8' AND c.fes IS NULL " +
                                            "ORDER BY c.sort");
        }

        /// <summary>
        /// Direct children of chapter id, leaving out rows where fes is set, ordered by sort and
        /// then sort_long. The title column is picked by Globals.langID and aliased to title, which
        /// DBCache reads.
        /// </summary>
        private List<Dictionary<String, String>> getSubChapterList(String id)
        {
            return db.Execute("SELECT m.image, m.caption, m.id as module_id, c.id as chapter_id, c.sort_long, c.title_" + Globals.langID + " AS title, c.color " +
                                       "FROM modules m INNER JOIN chapters c ON m.id=c.module_id " +
                                       "WHERE (c.parent_id='" + EscapeSqlValue(id) + "') AND c.fes IS NULL ORDER BY c.sort, sort_long");
        }

        // Doubles single quotes so a value can be placed inside a quoted SQL literal
        private static string EscapeSqlValue(string value)
        {
            // A null id returns null, which concatenation turns into an empty literal ''. For
            // example, a'b becomes a''b.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Directory.CreateDirectory also succeeds when the folder already exists; the check only
        /// skips that call.
        /// </summary>
        private void CreateIfMissing(string path)
        {
            bool folderExists = Directory.Exists(path);
            if (!folderExists)
                Directory.CreateDirectory(path);
        }
    }
}
