/*
 * Converts objects to and from XML by reflection, guided by document, block, field and relation
 * attributes on their types and properties. Two layouts are handled. Overloads without a namespace
 * read an xml/blocks/block/members structure in TIBlockNames.BlocksNS and write through
 * BlockWriter; overloads taking a namespace read and write elements named after each attribute's
 * Id. The public Load and Save overloads wrap their input or output, then hand off to private
 * Load, LoadBlock, LoadField(s) and LoadRelation(s), or Save, SaveBlock, SaveField(s) and
 * SaveRelation(s), which recurse through related objects. The static WriteEmptyBlocks and
 * WriteDefaults flags and a subclass-constructor cache are shared by every call, so the flags must
 * be set before a save or load starts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace EVTARIX.Common
{
    #region TISerialize

    /// <summary>
    /// Every setting lives in static fields in the Data region, so a change made through this class
    /// affects every caller in the process.
    /// </summary>
    public static class TISerialize
    {
        #region Public properties

        /// <summary>
        /// Global default handed to each relation attribute's WriteEmptyBlock. When that yields
        /// true, null relation values are still written as blocks. In the block layout, a loaded
        /// block with neither a members nor a blocks child then reads back as null.
        /// </summary>
        public static bool WriteEmptyBlocks
        {
            get { return sblnWriteEmptyBlocks; }
            set { sblnWriteEmptyBlocks = value; }
        }

        /// <summary>
        /// When true, every field is written whatever its Default. When false, a scalar field is
        /// skipped if it compares equal to its attribute's Default. In the namespace layout, an
        /// array field is skipped when it is null or empty.
        /// </summary>
        public static bool WriteDefaults
        {
            get { return sblnWriteDefaults; }
            set { sblnWriteDefaults = value; }
        }

        #endregion

        #region Load

        /// <summary>
        /// Reads the whole reader into an XmlDocument and builds a new component, or a new array
        /// for an array type, from the block layout. The result is null when the type or its
        /// element type has no block attribute or the layout is not found.
        /// </summary>
        public static object Load(Type objComponentType, XmlReader objReader)
        {
            XmlDocument objDocument;

            objDocument = new XmlDocument ();
            objDocument.Load ( objReader );

            return Load(objComponentType, objDocument.DocumentElement);
        }

        /// <summary>
        /// Builds a new component from elements named by the block Id in componentNamespace,
        /// searching from the document root.
        /// </summary>
        public static object Load(Type componentType, XmlReader reader, string componentNamespace)
        {
            XDocument document = XDocument.Load(reader);

            return Load(componentType, document.Root, componentNamespace);
        }

        /// <summary>
        /// Fills an existing component in place, with its runtime type deciding which attributes
        /// are read. A null component makes the call return without reading from the reader.
        /// </summary>
        public static void Load(object component, XmlReader reader)
        {
            if (component != null)
            {
                Type componentType = component.GetType();

                XmlDocument document = new XmlDocument();
                document.Load(reader);

                Load(componentType, ref component, document.DocumentElement);
            }
        }

        /// <summary>
        /// Namespace-layout counterpart of the in-place load. A null component again returns
        /// without reading.
        /// </summary>
        public static void Load(object component, XmlReader reader, string componentNamespace)
        {
            if (component != null)
            {
                Type componentType = component.GetType();

                XDocument document = XDocument.Load(reader);

                Load(componentType, ref component, document.Root, componentNamespace);
            }
        }


        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static object Load(Type objComponentType, XmlNode objDocument)
        {
            Object objComponent;

            objComponent = null;
            Load(objComponentType, ref objComponent, objDocument);

            return objComponent;
        }

        /// <summary>
        /// The search starts at the given element, which may itself be the first matching block
        /// element.
        /// </summary>
        public static object Load(Type componentType, XElement document, string componentNamespace)
        {
            Object component;

            component = null;
            Load(componentType, ref component, document, componentNamespace);

            return component;
        }


        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static void Load(Object component, XmlNode document)
        {
            if (component != null)
                Load(component.GetType(), ref component, document);
        }

        public static void Load(Object component, XElement document, string componentNamespace)
        {
            if (component != null)
                Load(component.GetType(), ref component, document, componentNamespace);
        }

        #endregion

        #region Save

        /// <summary>
        /// A null writer is ignored. Otherwise the writer is wrapped in a BlockWriter and the block
        /// layout is written through it.
        /// </summary>
        public static void Save(Object component, XmlWriter writer)
        {
            if (writer == null)
                return;

            Save(component, new BlockWriter(writer));
        }


        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static XmlDocument Save(Object component)
        {
            StringBuilder builder;
            XmlDocument   document;

            builder = new StringBuilder ();

            using ( XmlWriter writer = XmlWriter.Create ( builder ) )
            {
                Save(component, writer);
                writer.Flush();
            }

            document = new XmlDocument ();
            document.LoadXml ( builder.ToString () );

            return document;
        }

        /// <summary>
        /// Writes the namespace layout. The outer element is the document attribute's Id when the
        /// type, or the array's element type, has one. Failing that, an array whose element type
        /// has a block attribute gets its plural block name. Otherwise no outer element is written,
        /// and each component becomes a top-level block element.
        /// </summary>
        public static void Save(object component, XmlWriter writer, string componentNamespace)
        {
            if (writer == null)
                return;
            
            Type                         componentType;
            object[]                     components;
            string                       idOfDocument;
            string                       pluralIdOfBlock;
            
            idOfDocument   = null;
            pluralIdOfBlock = string.Empty;
            componentType = null;

            if (component != null)
            {
                TISerializeBlockAttribute blockInfo;
                TISerializeDocumentAttribute  documentInfo;
            
                componentType = component.GetType();
                if (componentType.IsArray)
                {
                    components = component as object[];

                    // For an array, the attributes are read from the element type, so the block
                    // and document ids come from the item type.
                    componentType = componentType.GetElementType();
                    object[] attributes = componentType.GetCustomAttributes(sobjTIBlockAttributeType, true);

                    blockInfo = attributes.Length > 0 ? attributes[0] as TISerializeBlockAttribute : null;
                    if (blockInfo != null)
                    {
                        // Example: a block Id of "order" with no Plural gives the outer element
                        // "orders"; a Plural of "people" is used as given.
                        if (string.IsNullOrEmpty(blockInfo.Plural))
                            pluralIdOfBlock = blockInfo.Id + "s";
                        else
                            pluralIdOfBlock = blockInfo.Plural;
                    }
                }
                else
                    components = new object[] {component};

                {
                    // Read for both arrays and single objects, so an array whose item type carries
                    // a document attribute is wrapped in one document element.
                    object[] attributes = componentType.GetCustomAttributes(sobjTIDocumentAttributeType, true);

                    documentInfo = attributes.Length > 0 ? attributes[0] as TISerializeDocumentAttribute : null;
                    if (documentInfo != null)
                        idOfDocument = documentInfo.Id;
                }
            }
            else
                components = new object[0];
            
            if (string.IsNullOrEmpty(idOfDocument))
            {
                if (!string.IsNullOrEmpty(pluralIdOfBlock))
                {
                    if (string.IsNullOrEmpty(componentNamespace))
                        writer.WriteStartElement(pluralIdOfBlock);
                    else
                        writer.WriteStartElement(pluralIdOfBlock, componentNamespace);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(componentNamespace))
                    writer.WriteStartElement(idOfDocument);
                else
                    writer.WriteStartElement(idOfDocument, componentNamespace);
            }

            // Children carry the namespace explicitly only when no document element was opened.
            // Under a document element opened with the namespace, writing them without one lets
            // them take the default namespace declared there, which is where the namespace-aware
            // Load looks for them.
            foreach (object element in components)
                Save(componentType, element, writer, string.IsNullOrEmpty(idOfDocument) ? componentNamespace : null);
            
            // Closes the single outer element opened above, if one was opened.
            if (!string.IsNullOrEmpty(idOfDocument) || !string.IsNullOrEmpty(pluralIdOfBlock))
                writer.WriteEndElement();
                
        }

        /// <summary>
        /// Writes into a string and parses it back. Whitespace-only text is preserved, so field
        /// values made only of spaces survive into the returned document.
        /// </summary>
        public static XDocument Save(object component, string componentNamespace)
        {
            StringBuilder builder;

            builder = new StringBuilder();

            using (XmlWriter writer = XmlWriter.Create(builder))
            {
                Save(component, writer, componentNamespace);
                writer.Flush();
            }

            return XDocument.Parse(builder.ToString(), LoadOptions.PreserveWhitespace);
        }
        
        #endregion

        #region Internal xml methods
        
        /// <summary>
        /// Reads the block layout. It looks for the first xml element in BlocksNS at or below
        /// objDocument, whose first child element must be blocks in the same namespace. Each block
        /// child whose id equals the element type's block Id becomes one object, in document order.
        /// Blocks with other ids are skipped, so subclass ids are not matched at this level.
        /// </summary>
        private static void Load(Type objComponentType, ref Object objComponent, XmlNode objDocument)
        {
            Type     objElementType;
            object[] aobjAttributes;
            
            bool          blnComponentIsArray;
            Object[]      aobjComponent = null;
            int           intSize;

            int           intIndex;
            
            objElementType = objComponentType;
            
            blnComponentIsArray = objComponentType.IsArray;
            intIndex            = 0;
            
            // intSize caps how many blocks are read. An existing array limits reading to its
            // length, a null array reads every match, and a single object reads one. Example: an
            // existing array of 3 with 5 matching blocks loads only the first 3.
            if (blnComponentIsArray)
            {
                objElementType = objComponentType.GetElementType ();

                aobjComponent = objComponent as Object[];

                if (aobjComponent != null)
                    intSize = aobjComponent.Length;
                else
                    intSize = int.MaxValue;
                    
            }
            else
            {
                intSize = 1;
                
                // Wrapping the single object lets the slot lookup below treat both cases alike. A
                // null object leaves a null slot, so LoadBlock constructs a new one.
                aobjComponent = new object [] { objComponent };
            }
            
            aobjAttributes = objElementType.GetCustomAttributes(sobjTIBlockAttributeType, true);
        
            // Parameterless constructor of the element type. It is null when there is none, and
            // LoadBlock then cannot create new objects for empty slots.
            ConstructorInfo   objConstructor = objElementType.GetConstructor(Type.EmptyTypes);
            TISerializeBlockAttribute objBlockInfo     = aobjAttributes.Length > 0 ? aobjAttributes [ 0 ] as TISerializeBlockAttribute : null;
            // A type without a block attribute loads nothing, and objComponent is left unchanged.
            if (objBlockInfo != null)
            {
                List<Object>     objElements = new List<Object> ();
                Object           objElement;
                XmlElement       objElementRoot;

                objElementRoot = SearchRoot(objDocument) as XmlElement;
                
                // A missing or empty xml wrapper returns early, leaving objComponent as it was.
                if
                (
                        objElementRoot == null || 
                        objElementRoot.LocalName != "xml" || 
                        objElementRoot.NamespaceURI != TIBlockNames.BlocksNS ||
                        objElementRoot.ChildNodes.Count == 0
                )
                    return;



                // Only the first child element is considered. If it is not a non-empty blocks
                // element, nothing is loaded even when one follows.
                objElementRoot = FirstElement(objElementRoot);
                
                if 
                (
                        objElementRoot == null || 
                        objElementRoot.LocalName != "blocks" || 
                        objElementRoot.NamespaceURI != TIBlockNames.BlocksNS ||
                        objElementRoot.ChildNodes.Count == 0
                )
                    return;
                        
                foreach (XmlNode objBlockNode in objElementRoot.ChildNodes)
                {
                    // Stops once the cap is reached. Only blocks that match the id count toward
                    // it.
                    if (intIndex == intSize)
                        break;
                    
                    if 
                    (
                            objBlockNode.NodeType == XmlNodeType.Element && 
                            objBlockNode.LocalName == "block" && 
                            objBlockNode.NamespaceURI == TIBlockNames.BlocksNS 
                    )
                    {
                        XmlElement objElementNode;
                        
                        objElementNode = objBlockNode as XmlElement;
                        if (objElementNode.GetAttribute("id") == objBlockInfo.Id)
                        {
                            // Reuses the existing slot, so an object already in the array is
                            // filled in place rather than replaced.
                            if (aobjComponent != null)
                                objElement = aobjComponent [ intIndex ];
                            else
                                objElement = null;

                            LoadBlock(objElementType, objConstructor, ref objElement, objElementNode);
                            objElements.Add(objElement);
                            intIndex++;
                        }
                    }
                }
                
                // An existing array receives the loaded objects from index 0, and slots past the
                // last matched block keep their previous contents. A null array is replaced by a
                // new one sized to the number of blocks read, built through the array type's int
                // constructor. Example: 2 matches give a new array of length 2.
                if (blnComponentIsArray)
                {
                    if (aobjComponent != null)
                        objElements.CopyTo(aobjComponent, 0);
                    else
                    {
                        objConstructor = objComponentType.GetConstructor(new Type [] { sobjIntType });
                        if (objConstructor != null)
                        {
                            aobjComponent = objConstructor.Invoke(new object [ ] { intIndex }) as object[];
                            
                            objElements.CopyTo(aobjComponent, 0);
                            objComponent = aobjComponent;
                        }
                    }
                }
                else
                {
                    // For a single object, the first loaded block is taken. If none matched,
                    // objComponent keeps its earlier value.
                    if (objElements.Count >= 1)
                        objComponent = objElements [ 0 ];
                }
            }
        }
        
        /// <summary>
        /// Reads the namespace layout. It finds the first element named by the block Id in
        /// strNameSpace, starting with objDocument itself, then reads that element and its
        /// same-named siblings. Example: with orders holding two order elements and an Id of order,
        /// both load. If the match is the root element, it is the only one read.
        /// </summary>
        private static void Load(Type objComponentType, ref Object objComponent, XElement objDocument, string strNameSpace)
        {
            Type     objElementType;
            object[] aobjAttributes;
            
            bool          blnComponentIsArray;
            Object[]      aobjComponent = null;
            int           intSize;

            int           intIndex;
            
            objElementType = objComponentType;
            
            blnComponentIsArray = objComponentType.IsArray;
            intIndex            = 0;
            
            if (blnComponentIsArray)
            {
                objElementType = objComponentType.GetElementType ();

                aobjComponent = objComponent as Object[];

                if (aobjComponent != null)
                    intSize = aobjComponent.Length;
                else
                    intSize = int.MaxValue;
                    
            }
            else
            {
                intSize = 1;
                
                aobjComponent = new object [] { objComponent };
            }
            
            aobjAttributes = objElementType.GetCustomAttributes(sobjTIBlockAttributeType, true);
        
            ConstructorInfo   objConstructor = objElementType.GetConstructor(Type.EmptyTypes);
            TISerializeBlockAttribute objBlockInfo     = aobjAttributes.Length > 0 ? aobjAttributes [ 0 ] as TISerializeBlockAttribute : null;
            if (objBlockInfo != null)
            {
                List<Object>     objElements = new List<Object> ();
                Object           objElement;
                XName            objRootName;
                XElement         objElementRoot;
                IEnumerable<XElement> objBlockNodes;

                objRootName    = XName.Get ( objBlockInfo.Id, strNameSpace );
                objElementRoot = (from objChildElement in objDocument.DescendantsAndSelf(objRootName) select objChildElement).FirstOrDefault();
                
                if (objElementRoot != null)
                {
                    XElement objParent = objElementRoot.Parent;
                    
                    if (objParent == null)
                        objBlockNodes = new XElement [ ] { objElementRoot };
                    else
                        objBlockNodes = objParent.Elements(objRootName);
                        
                    // Each matching sibling fills the next slot, under the same cap and slot reuse
                    // as the block layout.
                    foreach (XElement objBlockNode in objBlockNodes)
                    {
                        if (intIndex == intSize)
                            break;
                        
                        if (aobjComponent != null)
                            objElement = aobjComponent [ intIndex ];
                        else
                            objElement = null;
    
                        LoadBlock ( objElementType, objConstructor, ref objElement, objBlockNode, strNameSpace );
                        objElements.Add(objElement);
                        intIndex ++;
    
                     }
               }

                // Sizing and copying into the result follow the block-layout overload above.
                if (blnComponentIsArray)
                {
                    if (aobjComponent != null)
                        objElements.CopyTo(aobjComponent, 0);
                    else
                    {
                        objConstructor = objComponentType.GetConstructor(new Type [] { sobjIntType });
                        if (objConstructor != null)
                        {
                            aobjComponent = objConstructor.Invoke(new object [ ] { intIndex }) as object[];
                            
                            objElements.CopyTo(aobjComponent, 0);
                            objComponent = aobjComponent;
                        }
                    }
                }
                else
                {
                    if (objElements.Count >= 1)
                        objComponent = objElements [ 0 ];
                }
            }
        }
        
        /// <summary>
        /// Creates the object when the slot is null, then applies each members child as field
        /// values and each blocks child as related objects. Returns true only when at least one
        /// such child was found, which LoadRelation uses to turn an empty block into null. An
        /// object passed in is filled in place and reflected on through the passed type, not its
        /// runtime type.
        /// </summary>
        private static bool LoadBlock(Type objElementType, ConstructorInfo objConstructor, ref Object objElement, XmlElement objBlockNode)
        {
            bool blnBlock;
            blnBlock = false;
            
            if (objElement == null)
            {
                object[] aobjAttributes;
                String   strBlockId;

                // With no parameterless constructor nothing is created: objElement stays null and
                // false is returned.
                if (objConstructor == null)
                    return false;
                    
                strBlockId     = objBlockNode.GetAttribute("id");
                aobjAttributes = objElementType.GetCustomAttributes(sobjTIBlockAttributeType, true);
                TISerializeBlockAttribute objBlockInfo = aobjAttributes.Length > 0 ? aobjAttributes [ 0 ] as TISerializeBlockAttribute : null;
                
                // A block id that differs from the type's own Id names a subclass. If
                // FindSubclassConstructor finds a subclass with that Id, its constructor replaces
                // the base one; otherwise an instance of the base type is created.
                if (objBlockInfo != null && String.Compare(objBlockInfo.Id, strBlockId, StringComparison.Ordinal) != 0)
                {
                    ConstructorInfo objSubclassConstructor;
                    
                    objSubclassConstructor = FindSubclassConstructor(objElementType, strBlockId);
                    
                    if (objSubclassConstructor != null)
                        objConstructor = objSubclassConstructor;
                }
                
                objElement     = objConstructor.Invoke ( null );
                // Reflecting on the created runtime type lets subclass properties be read as well.
                objElementType = objElement.GetType();
            }
            
            PropertyInfo [] aobjProperties = objElementType.GetProperties();
            
            foreach (XmlNode objNode in objBlockNode.ChildNodes)
            {
                if (objNode.NodeType == XmlNodeType.Element && objNode.LocalName == "members" && objNode.NamespaceURI == TIBlockNames.BlocksNS)
                {
                    LoadFields(aobjProperties, objElement, objNode);
                    blnBlock = true;
                }
                
                if (objNode.NodeType == XmlNodeType.Element && objNode.LocalName == "blocks" && objNode.NamespaceURI == TIBlockNames.BlocksNS)
                {
                    // The block's own id is passed so that relation groups without an explicit
                    // relation attribute get keys of the form parentId-childId.
                    LoadRelations(objBlockNode.GetAttribute("id"), aobjProperties, objElement, objNode);
                    blnBlock = true;
                }
            }
            
            return blnBlock;
        }
        
        /// <summary>
        /// Namespace-layout counterpart. The element's local name serves as the block id, and each
        /// property is matched to a child element by its field or relation Id. Returns true only
        /// when this call created the object, so filling an existing object, or having no
        /// constructor, yields false.
        /// </summary>
        private static bool LoadBlock(Type objElementType, ConstructorInfo objConstructor, ref Object objElement, XElement objBlockNode, string strNameSpace)
        {
            bool blnBlock;
            blnBlock = false;
            
            if (objElement == null)
            {
                object[] aobjAttributes;
                string   strBlockId;

                if (objConstructor == null)
                    return false;
                    
                strBlockId     = objBlockNode.Name.LocalName;
                aobjAttributes = objElementType.GetCustomAttributes(sobjTIBlockAttributeType, true);
                TISerializeBlockAttribute objBlockInfo = aobjAttributes.Length > 0 ? aobjAttributes [ 0 ] as TISerializeBlockAttribute : null;
                
                if (objBlockInfo != null && String.Compare(objBlockInfo.Id, strBlockId, StringComparison.Ordinal) != 0)
                {
                    ConstructorInfo objSubclassConstructor;
                    
                    objSubclassConstructor = FindSubclassConstructor(objElementType, strBlockId);
                    
                    if (objSubclassConstructor != null)
                        objConstructor = objSubclassConstructor;
                }
                
                objElement     = objConstructor.Invoke ( null );
                objElementType = objElement.GetType();
                blnBlock       = true;
            }
            
            PropertyInfo [] aobjProperties = objElementType.GetProperties();
            TISerializeFieldAttribute    objFieldInfo;
            TISerializeRelationAttribute objRelationInfo;
            
            // A property carrying both a field and a relation attribute is loaded both ways, with
            // the relation applied second.
            foreach (PropertyInfo objProperty in aobjProperties)
            {
                objFieldInfo    = objProperty.GetCustomAttributes(sobjTIFieldAttributeType, true).FirstOrDefault() as TISerializeFieldAttribute;
                objRelationInfo = objProperty.GetCustomAttributes(sobjTIRelationAttributeType, true).FirstOrDefault() as TISerializeRelationAttribute;
                
                if (objFieldInfo != null)
                    LoadField(objProperty, objElement, objFieldInfo, objBlockNode, strNameSpace);
                    
                if (objRelationInfo != null)
                    LoadRelation(objProperty, objElement, objRelationInfo, objBlockNode, strNameSpace);
            }

            return blnBlock;
        }
        
        /// <summary>
        /// Searches the base type's own assembly for a subclass whose block attribute has the given
        /// Id, and returns that subclass's parameterless constructor or null. Results, null
        /// included, are cached by block id alone, so the answer found for the first base type
        /// asked about an id is returned for every later lookup of that id. The check is repeated
        /// inside the lock so that two threads missing the cache at once search only once.
        /// </summary>
        private static ConstructorInfo FindSubclassConstructor(Type objElementType, string strBlockId)
        {
            if (!sobjConstructors.ContainsKey(strBlockId))
            {
                lock (sobjConstructors)
                {
                    if (!sobjConstructors.ContainsKey(strBlockId))
                    {
                        ConstructorInfo objSubclassConstructor;
                        objSubclassConstructor = null;

                        Assembly objAssembly;
                        Type [ ] aobjTypes;

                        objAssembly    = objElementType.Assembly;
                        // Only the base type's assembly is searched, so subclasses declared in
                        // other assemblies are not found.
                        aobjTypes = objAssembly.GetTypes();
                        
                        foreach (Type objSubclassType in aobjTypes)
                            if (objSubclassType.IsSubclassOf(objElementType))
                            {
                                object[] aobjAttributes = objSubclassType.GetCustomAttributes(sobjTIBlockAttributeType, true);
                                TISerializeBlockAttribute objBlockInfo     = aobjAttributes.Length > 0 ? aobjAttributes [ 0 ] as TISerializeBlockAttribute : null;
                                
                                if (objBlockInfo != null && String.Compare(objBlockInfo.Id, strBlockId, StringComparison.Ordinal) == 0)
                                {
                                    objSubclassConstructor = objSubclassType.GetConstructor(Type.EmptyTypes);
                                    break;
                                }
                            }
                            
                        // Stored even when null, so an unknown id is not searched again.
                        sobjConstructors.Add(strBlockId, objSubclassConstructor);
                    }
                }
            }

            return sobjConstructors [strBlockId];
        }

        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        private static void LoadFields(PropertyInfo [] aobjProperties, Object objElement, XmlNode objMembersNode)
        {
            Dictionary<string, string>  objFieldValues = new Dictionary<string, string>();
            XmlElement objFieldNode;
            
            foreach (XmlNode objMemberNode in objMembersNode.ChildNodes)
            {
                if (objMemberNode.NodeType == XmlNodeType.Element && objMemberNode.LocalName == "member" && objMemberNode.NamespaceURI == TIBlockNames.BlocksNS)
                {
                    objFieldNode = objMemberNode as XmlElement;

                    string strValue = null;
                    
                    if (string.Compare(objFieldNode.GetAttribute("null"), "true", StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        string strContentType = objFieldNode.GetAttribute("contenttype");
                    
                        if (strContentType == null)
                            strContentType = string.Empty;
                        // contenttype selects the decoding. base64 text is decoded to bytes read
                        // as UTF-8, zip text goes through TIZip.DecompressString, xml keeps the
                        // inner markup, and any other value, or no attribute, takes the plain
                        // inner text.
                        switch (strContentType.ToLowerInvariant())
                        {
                            case "base64":
                                strValue = Encoding.UTF8.GetString(Convert.FromBase64String(objFieldNode.InnerText));
                                break;
                                
                            case "zip":
                                strValue = TIZip.DecompressString(objFieldNode.InnerText);
                                break;
                                
                            case "xml":
                                strValue = objFieldNode.InnerXml;
                                break;
                                
                            default:
                                strValue = objFieldNode.InnerText;
                                break;
                        }
                    }
                    
                    objFieldValues.Add(objFieldNode.GetAttribute("id"), strValue);
                }
            }
            
            foreach (PropertyInfo objField in aobjProperties)
                LoadField(objField, objElement, objFieldValues);
        }
        
        /// <summary>
        /// Enums are read as int, matching the int cast applied when saving; every other type
        /// passes through unchanged.
        /// </summary>
        private static Type SerializedType ( Type objType )
        {
            Type objSerializedType;

            objSerializedType = objType;
            
            if (objSerializedType.IsEnum)
                objSerializedType = typeof ( int );
                
            return objSerializedType;
        }
        
        /// <summary>
        /// Only properties with a field attribute are touched. A value present in the dictionary,
        /// even a null one, is converted with TIConvert.ToObject. An absent value falls back to a
        /// non-null Default, and otherwise the property keeps its current value.
        /// </summary>
        private static void LoadField(PropertyInfo objField, Object objElement, Dictionary<string, string> objFieldValues)
        {
            object[] aobjAttributes;
            aobjAttributes = objField.GetCustomAttributes(sobjTIFieldAttributeType, true);
            
            TISerializeFieldAttribute objFieldInfo = aobjAttributes.Length > 0 ? aobjAttributes [ 0 ] as TISerializeFieldAttribute : null;
            if (objFieldInfo != null)
            {
                if (objFieldValues.ContainsKey(objFieldInfo.Id))
                    objField.SetValue(objElement, TIConvert.ToObject(objFieldValues [ objFieldInfo.Id ], SerializedType ( objField.PropertyType ), true ), null);        
                else if (objFieldInfo.Default != null)
                    objField.SetValue(objElement, objFieldInfo.Default, null);        
            }
        }
        
        /// <summary>
        /// Reads the first child element named by the field Id in the namespace. An array is
        /// rebuilt from that element's children named by TIConvert.ToXmlType of the item type, each
        /// converted separately; a scalar goes through LoadValue. An absent element applies a
        /// non-null Default or leaves the property unchanged. An element present but with no
        /// matching items yields an empty array.
        /// </summary>
        private static void LoadField(PropertyInfo objField, Object objElement, TISerializeFieldAttribute objFieldInfo, XElement objBlockNode, string strNameSpace)
        {
            XName objName;
            int   intIndex;

            objName = XName.Get(objFieldInfo.Id, strNameSpace);
            XElement objFieldNode = (from element in objBlockNode.Elements(objName) select element).FirstOrDefault();
            
            if (objFieldNode != null)
            {
                if (objField.PropertyType.IsArray)
                {
                    Type  objItemType;
                    Array objValue;
                    
                    objItemType = SerializedType(objField.PropertyType.GetElementType());
                    
                    string strXmlType = TIConvert.ToXmlType(objItemType);

                    IEnumerable<XElement> itemFieldNodes = (from element in objFieldNode.Elements(XName.Get(strXmlType, strNameSpace)) select element);
                    ConstructorInfo objConstructor = objField.PropertyType.GetConstructor(new Type [] { sobjIntType });
                    int intCount = itemFieldNodes.Count();
                    
                    // Starts at -1 because the index is pre-incremented, so the first item lands
                    // at index 0.
                    intIndex = -1;
                    
                    objValue = objConstructor.Invoke(new object [] { intCount }) as Array;
                    
                    foreach (XElement itemFieldNode in itemFieldNodes)
                        objValue.SetValue(TIConvert.ToObject(LoadValue(itemFieldNode), objItemType, true), ++intIndex);
                        
                    objField.SetValue(objElement, objValue, null);
                }
                else
                    objField.SetValue(objElement, TIConvert.ToObject(LoadValue(objFieldNode), SerializedType ( objField.PropertyType ), true), null);
            }
            else  if (objFieldInfo.Default != null)
                objField.SetValue(objElement, objFieldInfo.Default, null);        
        }
        
        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        private static string LoadValue(XElement objValueNode)
        {
            string strValue = null;
            // The extension GetAttribute yields null when the attribute is absent, and
            // string.Compare treats null as unequal to "true", so only an explicit null="true"
            // gives a null value.
            if (string.Compare(objValueNode.GetAttribute("null"), "true", StringComparison.OrdinalIgnoreCase) != 0)
            {
                string strContentType = objValueNode.GetAttribute("contenttype");
            
                // Needed here because the XElement GetAttribute extension returns null for a
                // missing attribute, where XmlElement.GetAttribute returns an empty string.
                if (strContentType == null)
                    strContentType = string.Empty;
                switch (strContentType.ToLowerInvariant())
                {
                    case "base64":
                        byte [] buffer;
                        buffer = Convert.FromBase64String(objValueNode.Value);
                        strValue = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                        break;
                        
                    case "zip":
                        strValue = TIZip.DecompressString(objValueNode.Value);
                        break;
                        
                    case "xml":
                        XElement node = (from x in objValueNode.Elements() select x).FirstOrDefault();
                        if (node != null)
                            strValue = node.ToString();
                        break;
                        
                    default:
                        strValue = objValueNode.Value;
                        break;
                }
            }
            return strValue;
        }
        
        /// <summary>
        /// Groups the child block elements by relation key before loading, so all blocks for one
        /// relation property arrive together. A relation attribute gives the key directly. Example:
        /// a parent block with id order holding two line blocks without a relation attribute yields
        /// one group keyed order-line containing both.
        /// </summary>
        private static void LoadRelations(string strParentId, PropertyInfo [] aobjProperties, Object objElement, XmlNode objBlocksNode)
        {
            Dictionary<string, List<Object>>  objBlocks = new Dictionary<string, List<Object>>();
            
            XmlElement    objBlockNode;
            string        strRelation;
            List<Object> objElements;

            foreach (XmlNode objBlock in objBlocksNode.ChildNodes)
            {
                if (objBlock.NodeType == XmlNodeType.Element && objBlock.LocalName == "block" && objBlock.NamespaceURI == TIBlockNames.BlocksNS)
                {
                    objBlockNode = objBlock as XmlElement;
                    
                    strRelation = objBlockNode.GetAttribute("relation");
                    
                    if (string.IsNullOrEmpty(strRelation))
                    {
                        strRelation = string.Format(CultureInfo.InvariantCulture, "{0}-{1}", strParentId, objBlockNode.GetAttribute("id"));
                    }
                    
                    if (objBlocks.ContainsKey(strRelation))
                        objElements = objBlocks [ strRelation ];
                    else
                    {
                        objElements = new List<Object> ();
                        objBlocks.Add(strRelation, objElements);
                    }
                    
                    objElements.Add(objBlockNode);
                }
            }
            
                
            // Every property is visited. Those with a relation attribute are set, to null when
            // their key has no group.
            foreach (PropertyInfo objProperty in aobjProperties)
                LoadRelation(objProperty, objElement, objBlocks);
        }
        
        /// <summary>
        /// Builds each block of the matching group into an object. For an array property every
        /// block becomes an element, in document order; a non-array property uses only the first
        /// block. With no group for its Id, the property is set to null, replacing any existing
        /// value.
        /// </summary>
        private static void LoadRelation(PropertyInfo objRelation, Object objParentElement, Dictionary<string, List<Object>> objRelationElements)
        {
            object[] aobjAttributes;

            aobjAttributes = objRelation.GetCustomAttributes(sobjTIRelationAttributeType, true);

            TISerializeRelationAttribute objRelationInfo = aobjAttributes.Length > 0 ? aobjAttributes [ 0 ] as TISerializeRelationAttribute : null;

            if (objRelationInfo != null)
            {
                Object objChildElement = null;
                
                if (objRelationElements.ContainsKey(objRelationInfo.Id))
                {
                    List<Object> objElements = objRelationElements [ objRelationInfo.Id ];
                    ConstructorInfo constructorInfo;
                    Type objElementType ;
                    bool blnEmptyBlock;

                    objElementType = objRelation.PropertyType;
                    // When the relation's WriteEmptyBlock yields true, a block that LoadBlock
                    // reports as empty (no members or blocks child) is stored as null instead of
                    // as a default-constructed object.
                    blnEmptyBlock = objRelationInfo.WriteEmptyBlock(sblnWriteEmptyBlocks);
                    
                    if (objElementType.IsArray)
                    {
                        objElementType = objElementType.GetElementType();
                        constructorInfo = objElementType.GetConstructor(Type.EmptyTypes);
                        
                        for ( int i = 0 ; i < objElements.Count ; i++ )
                        {
                            if ( !LoadBlock ( objElementType, constructorInfo, ref objChildElement, (XmlElement)objElements [ i ]) )
                                if ( blnEmptyBlock )
                                    objChildElement = null;

                            // The list is reused in place: each XmlElement is replaced by the
                            // object built from it, so the list can then be copied straight into
                            // the typed array.
                            objElements [ i ] = objChildElement;
                            objChildElement = null;  // to force the creation of a new object if needed
                        }
                        
                        // The array property's int constructor creates an array of exactly the
                        // group's size.
                        constructorInfo = objRelation.PropertyType.GetConstructor(new Type [] { sobjIntType });
                        Object [ ] objArray = constructorInfo.Invoke ( new object [ ] { objElements.Count } ) as Object [];
                        objElements.CopyTo(objArray);
                        
                        objChildElement = objArray;
                    }
                    else
                    {
                        constructorInfo = objElementType.GetConstructor(Type.EmptyTypes);
                        
                        if ( !LoadBlock ( objElementType, constructorInfo, ref objChildElement, (XmlElement)objElements [ 0 ]) )
                            if ( blnEmptyBlock )
                                objChildElement = null;
                    }
                }
                
                objRelation.SetValue(objParentElement, objChildElement, null);
            }
        }
        
        /// <summary>
        /// Looks for a child element named by the relation Id, whose child elements are the related
        /// blocks. An array property gets one element per child, whatever its name, since LoadBlock
        /// treats the name as the block id. A non-array property takes the first child, or null
        /// when the relation element is empty. If the relation element is absent, the property is
        /// left unchanged.
        /// </summary>
        private static void LoadRelation(PropertyInfo objRelation, Object objParentElement, TISerializeRelationAttribute objRelationInfo, XElement objBlockNode, string strNameSpace)
        {
            XName objName;
            
            objName = XName.Get(objRelationInfo.Id, strNameSpace);
            XElement objRelationNode = (from element in objBlockNode.Elements(objName) select element).FirstOrDefault();
            
            if (objRelationNode != null)
            {
                Type objElementType = objRelation.PropertyType;
                ConstructorInfo constructorInfo;
                Object objChildElement;

                if (objElementType.IsArray)
                {
                    constructorInfo = objRelation.PropertyType.GetConstructor(new Type [] { sobjIntType });
                    IEnumerable<XElement> blockNodes = objRelationNode.Elements();
                    int intCount = blockNodes.Count();
                    int intIndex = -1;
                    Array objArray;
                    bool blnEmptyBlock;
                    
                    objArray = constructorInfo.Invoke(new object [] { intCount }) as Array;
                    blnEmptyBlock = objRelationInfo.WriteEmptyBlock(sblnWriteEmptyBlocks);

                    objElementType  = objElementType.GetElementType();
                    constructorInfo = objElementType.GetConstructor(Type.EmptyTypes);
                    
                    foreach (XElement objBlock in blockNodes)
                    {
                        // Reset on each pass so that LoadBlock creates a fresh object for every
                        // block.
                        objChildElement = null;
    
                        if ( !LoadBlock ( objElementType, constructorInfo, ref objChildElement, objBlock, strNameSpace ) )
                            if ( blnEmptyBlock )
                                objChildElement = null;
        
                        objArray.SetValue(objChildElement, ++intIndex);
                    }
                    
                    objRelation.SetValue(objParentElement, objArray, null);
                }
                else
                {
                    XElement objBlock = ( from element in objRelationNode.Elements () select element ).FirstOrDefault ();

                    constructorInfo = objElementType.GetConstructor(Type.EmptyTypes);
                    objChildElement = null;

                    if ( objBlock != null )
                        LoadBlock ( objElementType, constructorInfo, ref objChildElement, objBlock, strNameSpace );

                    objRelation.SetValue(objParentElement, objChildElement, null);
                }
            }
        }  
        
        /// <summary>
        /// Writes the block layout through BlockWriter in a fixed order: Begin with the document Id
        /// (an empty string when there is none), StartBlocks, one block per component, EndBlocks,
        /// then End. For an array, each element is written using the array's element type, not its
        /// runtime type.
        /// </summary>
        private static void Save(Object objComponent, BlockWriter objBlockWriter)
        {
            object[] aobjAttributes;
            
            string     strDocumentId;
            Type       objComponentType;
            Object[]   aobjComponent;
            
            strDocumentId = string.Empty;
            objComponentType = null;
            
            if (objComponent != null)
            {
                objComponentType = objComponent.GetType();
                
                if (objComponentType.IsArray)
                {
                    aobjComponent = objComponent as Object [];
                    objComponentType = objComponentType.GetElementType();
                }
                else
                    aobjComponent = new Object [] { objComponent };
                    
                aobjAttributes = objComponentType.GetCustomAttributes(sobjTIDocumentAttributeType, true);
            
                TISerializeDocumentAttribute objDocumentInfo = aobjAttributes.Length > 0 ? aobjAttributes [ 0 ] as TISerializeDocumentAttribute : null;
                
                if (objDocumentInfo != null)
                {
                    strDocumentId = objDocumentInfo.Id;
                    
                    if (strDocumentId == null)
                        strDocumentId = string.Empty;
                }
            }
            else
                aobjComponent = new Object [] { };
                
            objBlockWriter.Begin(strDocumentId);
            
            bool blnFirst = true;
            
            foreach (Object objElement in aobjComponent)
                SaveBlock(objComponentType, objElement, objBlockWriter, string.Empty, ref blnFirst, sblnWriteEmptyBlocks);
                
            // No block was written, so StartBlocks has not been called yet. Calling it now keeps
            // it paired with the EndBlocks that always follows.
            if (blnFirst)
                objBlockWriter.StartBlocks();
                
            objBlockWriter.EndBlocks();
            objBlockWriter.End();
        }
           
        
        /// <summary>
        /// blnFirst is shared across sibling calls, so StartBlocks is issued once, just before the
        /// first block that is actually written.
        /// </summary>
        private static void SaveBlock(Type objComponentType, Object objComponent, BlockWriter objBlockWriter, string strRelation, ref bool blnFirst, bool blnWriteEmptyBlock)
        {
            object[] aobjAttributes    = objComponentType.GetCustomAttributes(sobjTIBlockAttributeType, true);
            TISerializeBlockAttribute objBlockInfo = aobjAttributes.Length > 0 ? aobjAttributes [ 0 ] as TISerializeBlockAttribute : null;
            
            // The | binds tighter than &&, so this reads: the type has a block attribute, and
            // either the object is non-null or an empty block is wanted. A null object then
            // produces only the StartBlock and EndBlock calls.
            if (objBlockInfo != null && objComponent != null | blnWriteEmptyBlock)
            {
                if (blnFirst)
                {
                    blnFirst = false;
                    objBlockWriter.StartBlocks();
                }

                // strRelation is empty for top-level blocks and holds the relation Id for related
                // ones.
                objBlockWriter.StartBlock(objBlockInfo.Id, strRelation);
                
                if (objComponent != null)
                {
                    PropertyInfo [] aobjProperties = objComponentType.GetProperties();
                    SaveFields(aobjProperties, objComponent, objBlockWriter);
                    SaveRelations(aobjProperties, objComponent, objBlockWriter);
                }
                
                objBlockWriter.EndBlock();
            }
        }

        /// <summary>
        /// Writes one element named by the block Id, holding field elements followed by relation
        /// elements. A null object, or a type without a block attribute, writes nothing.
        /// strNameSpace is null for nested objects, which then take the default namespace in scope.
        /// </summary>
        private static void Save(Type objComponentType, Object objComponent, XmlWriter objWriter, string strNameSpace)
        {
            object[] aobjAttributes;

            aobjAttributes = objComponentType.GetCustomAttributes(sobjTIBlockAttributeType, true);

            TISerializeBlockAttribute objBlockInfo = aobjAttributes.Length > 0 ? aobjAttributes[0] as TISerializeBlockAttribute : null;

            if (objBlockInfo != null && objComponent != null)
            {
                PropertyInfo[] aobjProperties = objComponentType.GetProperties();

                if (string.IsNullOrEmpty(strNameSpace))
                    objWriter.WriteStartElement(objBlockInfo.Id);
                else
                    objWriter.WriteStartElement(objBlockInfo.Id, strNameSpace);

                SaveFields(aobjProperties, objComponent, objWriter);
                SaveRelations(aobjProperties, objComponent, objWriter);

                objWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// StartMembers is issued lazily by the first saved field, and EndMembers only if that
        /// happened, so a block whose fields are all skipped has no members section.
        /// </summary>
        private static void SaveFields(PropertyInfo [] aobjProperties, Object objComponent, BlockWriter objBlockWriter)
        {
            bool blnFirst = true;
            
            foreach (PropertyInfo objChildProperty in aobjProperties)
                SaveField(objComponent, objChildProperty, ref blnFirst, objBlockWriter);
                
            if (!blnFirst)
                objBlockWriter.EndMembers();
        }
        
        private static void SaveFields(PropertyInfo [] aobjProperties, Object objComponent, XmlWriter objWriter)
        {
            foreach (PropertyInfo objChildProperty in aobjProperties)
                SaveField(objComponent, objChildProperty, objWriter);
        }

        /// <summary>
        /// Only properties with a field attribute are written. A value that is not IComparable is
        /// handled as null.
        /// </summary>
        private static void SaveField(Object objComponent, PropertyInfo objProperty, ref bool blnFirst, BlockWriter objBlockWriter)
        {
            object[] aobjAttributes;
            
            aobjAttributes = objProperty.GetCustomAttributes(sobjTIFieldAttributeType, true);
        
            TISerializeFieldAttribute objFieldInfo = aobjAttributes.Length > 0 ? aobjAttributes[0] as TISerializeFieldAttribute : null;
            if (objFieldInfo != null)
            {
                IComparable objDefaultValue;
                IComparable objValue;
                bool blnSave = false;
                string strContentType;
                
                objDefaultValue = objFieldInfo.Default;
                objValue        = objProperty.GetValue(objComponent, null) as IComparable;

                // Enums are stored as int, so SerializedType can read them back as int.
                if (objProperty.PropertyType.IsEnum)
                    objValue = (int)objValue;

                // Decides whether to write the field: always under WriteDefaults; always when
                // Default is null for a non-string property; otherwise only when value and Default
                // differ, checked from both sides so that a null on either side counts. Example:
                // an int field with Default 0 holding 0 is skipped and holding 5 is written; a
                // string field with Default null holding null is skipped and holding "a" is
                // written.
                if (sblnWriteDefaults || objDefaultValue == null && objProperty.PropertyType != sobjStringType)
                    blnSave = true;
                else
                    if ( objValue != null && objValue.CompareTo(objDefaultValue) != 0 || 
                         objDefaultValue != null && objDefaultValue.CompareTo(objValue) != 0 )
                        blnSave = true;
                
                if (blnSave)
                {
                    strContentType = objFieldInfo.ContentType;
                    
                    if (blnFirst)
                    {
                        blnFirst = false;
                        objBlockWriter.StartMembers();
                    }
                    
                    // A content type of member (any case) defers to the component's own
                    // ContentType string property, or to none if the component has no such
                    // property.
                    if (string.Compare(strContentType, "member", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        PropertyInfo objInfo = objComponent.GetType().GetProperty ( "ContentType" );
                        
                        if (objInfo != null)
                            strContentType = objInfo.GetValue(objComponent, null) as string;
                        else
                            strContentType = null;
                    }
                    
                    // Non-null values are converted with TIConvert.ToInternalString. A null is
                    // written through the overload taking an empty string and true.
                    if (objValue != null)
                        objBlockWriter.WriteMember(objFieldInfo.Id, TIConvert.ToInternalString(objValue), false, strContentType);
                    else
                        objBlockWriter.WriteMember(objFieldInfo.Id, string.Empty, true);
                }
            }
        }
        
        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        private static void SaveField(Object objComponent, PropertyInfo objProperty, XmlWriter objWriter)
        {
            object[] aobjAttributes;
            
            aobjAttributes = objProperty.GetCustomAttributes(sobjTIFieldAttributeType, true);
        
            TISerializeFieldAttribute objFieldInfo = aobjAttributes.Length > 0 ? aobjAttributes[0] as TISerializeFieldAttribute : null;
            if (objFieldInfo != null)
            {
                bool blnArray;
                object objValue;
                
                IComparable objDefaultValue;

                IComparable objComparable;
                Array objTheArray = null;

                bool blnSave = false;
                
                blnArray = objProperty.PropertyType.IsArray;
                objValue = objProperty.GetValue(objComponent, null);
                objDefaultValue = objFieldInfo.Default;
                
                // The same int mapping for enums as in the block layout, so the two layouts read
                // enum values back alike.
                if (objProperty.PropertyType.IsEnum)
                    objValue = (int) objValue;
                
                objComparable = objValue as IComparable;
                
                if (blnArray)
                {
                    objTheArray = (Array)objValue;

                    blnSave = sblnWriteDefaults || objTheArray != null && objTheArray.Length > 0;
                }
                else
                    if (sblnWriteDefaults || objDefaultValue == null && objProperty.PropertyType != sobjStringType)
                        blnSave = true;
                    else
                        if ( objComparable != null && objComparable.CompareTo(objDefaultValue) != 0 || 
                             objDefaultValue != null && objDefaultValue.CompareTo(objComparable) != 0 )
                            blnSave = true;
                
                if (blnSave)
                {
                    objWriter.WriteStartElement(objFieldInfo.Id);
                    // System.Array is not IComparable, so for an array field it is objTheArray
                    // that marks a value as present. A null array written under WriteDefaults gets
                    // null="true".
                    if (objComparable != null || objTheArray != null)
                    {
                        string strContentType = objFieldInfo.ContentType;
                        
                        if (string.Compare(strContentType, "member", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            PropertyInfo objInfo = objComponent.GetType().GetProperty ( "ContentType" );
                            
                            if (objInfo != null)
                                strContentType = objInfo.GetValue(objComponent, null) as string;
                            else
                                strContentType = null;
                        }
                        
                        // Lowercased because SaveValue matches content types case-sensitively.
                        // Example: Base64 becomes base64 and takes the base64 branch.
                        if (strContentType == null)
                            strContentType = string.Empty;
                        else
                            strContentType = strContentType.ToLowerInvariant();
                                
                        if (blnArray)
                        {
                            Type objTypeElement;
                            
                            objTypeElement = objProperty.PropertyType.GetElementType();
                            
                            string strTypeElement = TIConvert.ToXmlType(objTypeElement);
                            
                            // Each item element is named by TIConvert.ToXmlType of the declared
                            // element type and carries the same content type.
                            foreach (object objElement in objTheArray)
                            {
                                objWriter.WriteStartElement(strTypeElement);
                                SaveValue(TIConvert.ToInternalString(objElement), strContentType, objWriter);
                                objWriter.WriteEndElement();
                            }
                        }
                        else
                            SaveValue(TIConvert.ToInternalString(objComparable), strContentType, objWriter);
                    }
                    else
                        objWriter.WriteAttributeString("null", "true");
                    objWriter.WriteEndElement();
                }
            }
        }
        
        /// <summary>
        /// Writes the contenttype attribute before any content, since XmlWriter needs attributes
        /// ahead of text. The value is then encoded to match LoadValue's decoding: UTF-8 bytes as
        /// base64, TIZip.CompressString for zip, raw markup for xml, and escaped text otherwise.
        /// The content type must already be lowercase.
        /// </summary>
        internal static void SaveValue(string strValue, string strContentType, XmlWriter objWriter)
        {
            if (!string.IsNullOrEmpty(strContentType))
                objWriter.WriteAttributeString("contenttype", strContentType);

            switch (strContentType)
            {
                case "base64":
                    objWriter.WriteString(Convert.ToBase64String(Encoding.UTF8.GetBytes(strValue)));
                    break;
                    
                case "zip":
                    objWriter.WriteString(TIZip.CompressString(strValue));
                    break;
                    
                case "xml":
                    // Raw output is not escaped, so the value must already be well-formed XML for
                    // the result to parse.
                    objWriter.WriteRaw(strValue);
                    break;
                    
                default:
                    objWriter.WriteString(strValue);
                    break;
            }
        }
        
        /// <summary>
        /// All relation blocks of one object share a single blnFirst, so they are written inside
        /// one StartBlocks/EndBlocks pair, which is closed only if a block was written.
        /// </summary>
        private static void SaveRelations(PropertyInfo [] aobjProperties, Object objComponent, BlockWriter objBlockWriter)
        {
            bool blnFirst = true;
            
            foreach (PropertyInfo objChildProperty in aobjProperties)
                SaveRelation(objComponent, objChildProperty, ref blnFirst, objBlockWriter);
                
                
            if (!blnFirst)
                objBlockWriter.EndBlocks();
        }

        private static void SaveRelations(PropertyInfo[] aobjProperties, Object objComponent, XmlWriter objWriter)
        {
            foreach (PropertyInfo objChildProperty in aobjProperties)
                SaveRelation(objComponent, objChildProperty, objWriter);
        }

        /// <summary>
        /// Each array item is written with its runtime type, so a subclass item uses its own block
        /// attribute and properties; a null item uses the declared element type. A null or empty
        /// array makes one call with a null object, which writes an empty block only when empty
        /// blocks are wanted.
        /// </summary>
        private static void SaveRelation(Object objComponent, PropertyInfo objProperty, ref bool blnFirst, BlockWriter objBlockWriter)
        {
            object[] aobjAttributes;
            
            aobjAttributes = objProperty.GetCustomAttributes(sobjTIRelationAttributeType, true);
        
            TISerializeRelationAttribute objRelationInfo = aobjAttributes.Length > 0 ? aobjAttributes [ 0 ] as TISerializeRelationAttribute : null;
            if (objRelationInfo != null)
            {
                Object objValue;
                Type   objObjectType;
                object[] aobjArray;
                bool blnEmptyBlock;
                
                objValue = objProperty.GetValue(objComponent, null);
                blnEmptyBlock = objRelationInfo.WriteEmptyBlock(sblnWriteEmptyBlocks);
                
                if (objProperty.PropertyType.IsArray)
                {
                    aobjArray        = objValue as object [];
                    objObjectType    = objProperty.PropertyType.GetElementType ();
                    
                    if (aobjArray != null && aobjArray.Length != 0)
                    {
                        foreach (var item in aobjArray)
                            SaveBlock(item != null ? item.GetType() : objObjectType, item, objBlockWriter, objRelationInfo.Id, ref blnFirst, blnEmptyBlock);
                    }
                    else
                        SaveBlock(objObjectType, null, objBlockWriter, objRelationInfo.Id, ref blnFirst, blnEmptyBlock);
                }
                else
                {
                    SaveBlock(objProperty.PropertyType, objValue, objBlockWriter, objRelationInfo.Id, ref blnFirst, blnEmptyBlock);
                }
            }
        }
        
        /// <summary>
        /// An array relation gets a wrapper element named by the relation Id, written when it has
        /// items or when empty blocks are wanted; null items inside it produce nothing. A non-array
        /// relation always gets its wrapper, which stays empty when the value is null.
        /// </summary>
        private static void SaveRelation(Object objComponent, PropertyInfo objProperty, XmlWriter objWriter)
        {
            object[] aobjAttributes;
            
            aobjAttributes = objProperty.GetCustomAttributes(sobjTIRelationAttributeType, true);
        
            TISerializeRelationAttribute objRelationInfo = aobjAttributes.Length > 0 ? aobjAttributes [ 0 ] as TISerializeRelationAttribute : null;
            if (objRelationInfo != null)
            {
                Object objValue;
                object[] aobjArray;
                bool blnEmptyBlock;
                
                objValue = objProperty.GetValue(objComponent, null);
                blnEmptyBlock = objRelationInfo.WriteEmptyBlock(sblnWriteEmptyBlocks);

                if (objProperty.PropertyType.IsArray)
                {
                    aobjArray = objValue as object[];

                    if (blnEmptyBlock || aobjArray != null && aobjArray.Length != 0)
                    {
                        objWriter.WriteStartElement(objRelationInfo.Id);
                        if (aobjArray != null)
                        {
                            foreach (var item in aobjArray)
                                Save(item != null ? item.GetType() : objProperty.PropertyType.GetElementType(), item, objWriter, null);
                        }
                        objWriter.WriteEndElement();
                    }
                }
                else
                {
                    objWriter.WriteStartElement(objRelationInfo.Id);
                    Save(objProperty.PropertyType, objValue, objWriter, null);
                    objWriter.WriteEndElement();
                }
            }
        }

        private static bool IsRoot(XmlNode objNode)
        {
            return objNode != null && objNode.LocalName == "xml" && objNode.NamespaceURI == TIBlockNames.BlocksNS;
        }
        
        /// <summary>
        /// Depth-first search in document order over element nodes. It returns the first node named
        /// xml in BlocksNS, including objNode itself, or null when there is none.
        /// </summary>
        private static XmlNode SearchRoot(XmlNode objNode)
        {
            if (IsRoot(objNode))
                return objNode;
                
            if (objNode != null)
                foreach (XmlNode objChild in objNode.ChildNodes)
                    if (objChild.NodeType == XmlNodeType.Element)
                    {
                        XmlNode objRoot;
                        
                        objRoot = SearchRoot(objChild);
                        if (objRoot != null)
                            return objRoot;
                    }
                    
            return null;
        }
        
        /// <summary>
        /// Returns the first child element, skipping text, comments and other node types, or null
        /// if there is none.
        /// </summary>
        private static XmlElement FirstElement(XmlElement objNode)
        {
            XmlElement objFirst;
            
            objFirst = null;
            foreach (XmlNode objChild in objNode.ChildNodes)
                if (objChild.NodeType == XmlNodeType.Element)
                {
                    objFirst = objChild as XmlElement;
                    break;
                }
                
            return objFirst;
        }
        
        #endregion
        
        /// <summary>
        /// Returns null rather than an empty string when the attribute is missing, which LoadValue
        /// relies on to tell an absent attribute apart.
        /// </summary>
        internal static string GetAttribute ( this XElement objElement, string strName )
        {
            XAttribute  objAttribute;
            
            objAttribute = objElement.Attribute ( strName );
            
            return objAttribute != null ? objAttribute.Value : null;
        }
        
        #region Data

        /// <summary>
        /// Attribute and primitive types looked up once and reused by every reflection call.
        /// </summary>
        private static Type sobjTIDocumentAttributeType  = typeof ( TISerializeDocumentAttribute );
        private static Type sobjTIBlockAttributeType     = typeof ( TISerializeBlockAttribute );
        private static Type sobjTIFieldAttributeType     = typeof ( TISerializeFieldAttribute );
        private static Type sobjTIRelationAttributeType  = typeof ( TISerializeRelationAttribute );
        private static Type sobjStringType               = typeof ( String );
        private static Type sobjIntType                  = typeof ( Int32 );
        
        /// <summary>
        /// Subclass constructor cache used by FindSubclassConstructor. It is shared across threads
        /// and keyed case-sensitively by block id.
        /// </summary>
        private static IDictionary<string, ConstructorInfo>  sobjConstructors = new System.Collections.Concurrent.ConcurrentDictionary<string, ConstructorInfo> ( StringComparer.Ordinal );

        /// <summary>
        /// These fields back the public WriteEmptyBlocks and WriteDefaults properties, and both
        /// start as false.
        /// </summary>
        private static bool sblnWriteEmptyBlocks = false;
        private static bool sblnWriteDefaults    = false;
        
        #endregion
    }
    #endregion
}
