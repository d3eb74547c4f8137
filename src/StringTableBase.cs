/*
 * Builds and persists a string table held in a StringTableData. Load parses spreadsheet XML text,
 * and LoadWorksheet turns each worksheet whose name lacks a leading underscore into blocks.
 * Leading rows give each column's attributes and later rows give its key/value strings.
 * LoadFromBundle instead replaces the data by deserializing a bundled protobuf asset, and Save and
 * ToBytes write the current data back out.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using ProtoBuf;
using Core;

[ObfuscatorSkipTypeName]
public class StringTableBase 
{
    /// <summary>
    /// Must be set before Load, because each parsed worksheet appends its blocks to
    /// tableData.Blocks; LoadFromBundle replaces it.
    /// </summary>
    protected App.Serialization.StringTableData tableData;

    /// <summary>
    /// Maps the ss prefix. Load sets it before the XPath queries in the helper methods run, and
    /// they depend on it.
    /// </summary>
    protected XmlNamespaceManager xmlNamespaces;

    public App.Serialization.StringTableData GetData() { return tableData; }

    protected void LoadWorksheet(XmlNode node)
    {
        XmlNodeList columnNodes = node.SelectNodes(".//ss:Row", xmlNamespaces);
        if (columnNodes == null)
            throw new StringTableException("node ss:Row not found");

        // found stays true while rows are attribute rows. The first row with no cells or an empty
        // first cell switches the rest of the sheet to value rows and is itself skipped.
        bool found = true;
        List<Core.StringTableBlock> blocks = new List<Core.StringTableBlock>();
        foreach (XmlNode columnNode in columnNodes)
        {
            XmlNodeList rowNodes = columnNode.SelectNodes(".//ss:Cell", xmlNamespaces);

            if (rowNodes == null)
                throw new StringTableException("node ss:Cell not found");
            
            if(rowNodes.Count < 1)
            {
                found = false;
                continue;
            }
            // The first cell names the attribute in header rows and is the string key in value
            // rows.
            string key = this.GetCellText(rowNodes[0]);

            if (key.Length == 0)
            {
                found = false; continue;
            }
            if (found)
            {
                int count = 1;
                int rowIndex = 1;
                while (count < rowNodes.Count)
                {
                    // ss:Index is 1-based and GetCellIndex subtracts one, so rowIndex is the
                    // zero-based column and block rowIndex-1 belongs to it; column 0 holds keys.
                    // Example: ss:Index="4" gives rowIndex 3 and block 2, and the padding grows
                    // blocks to at least three.
                    int ind = GetCellIndex(rowNodes[count]);
                    if (ind >= 0) rowIndex = ind; // read column index
                    while (blocks.Count <= rowIndex - 1)
                        blocks.Add(new Core.StringTableBlock());
                    App.Serialization.StringAttributes att = blocks[rowIndex - 1].Attributes;
                    string value = this.GetCellText(rowNodes[count]);
                    // Empty cells add no attribute, so one block's attribute set may be smaller
                    // than another's.
                    if( ! string.IsNullOrEmpty(value) ) att.Add( key, value );
                    count++;
                    rowIndex++;
                }
            }
            else
            {
                int count = 1;
                int rowIndex = 1;
                while (count < rowNodes.Count)
                {
                    int ind = GetCellIndex(rowNodes[count]);
                    if (ind >= 0) rowIndex = ind;
                    // Columns that no header row created are ignored.
                    if (rowIndex > blocks.Count)
                    {
                        break;// skipping additional column 
                    }
                    string value = this.GetCellText(rowNodes[count]);                  
                    if( ! string.IsNullOrEmpty(value) )
                    {
                        Dictionary<string, string> elem = blocks[rowIndex - 1].Values;
                        // A key repeated in the same block keeps its first value, and the
                        // duplicate is reported while loading goes on.
                        try
                        {
                            elem.Add(key, value);
                        }
                        catch(ArgumentException e)
                        {
                            Globals.ReportException("StringTable.AddWorksheet: \"" + key + " | " + value + "\"",e);
                        }
                    }
                    count++;
                    rowIndex++;
                }
            }
        }
        // A sheet whose rows are all header rows contributes no blocks. Otherwise its blocks are
        // appended as new entries, without merging into blocks of earlier sheets.
        if(found)
            Globals.AssertFail("StringTable: invalid worksheet");
        else
            tableData.Blocks.AddRange(blocks);
    }

    protected void Load(string text)
    {
        try
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the text are not fetched.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(new StringReader(text));
            xmlNamespaces = new XmlNamespaceManager(xmlDoc.NameTable);
            xmlNamespaces.AddNamespace("ss", "urn:schemas-microsoft-com:office:spreadsheet");

            XmlNodeList worksheetNodes = xmlDoc.SelectNodes("//ss:Worksheet", xmlNamespaces);
            if (worksheetNodes == null)
                throw new StringTableException("node ss:Worksheet not found");
            foreach ( XmlNode worksheetNode in worksheetNodes)
            {
                XmlNode nameNode = worksheetNode.SelectSingleNode("@ss:Name", xmlNamespaces);
                if (nameNode == null)
                    throw new StringTableException("attribute @ss:Name not found");
                string worksheetName = nameNode.InnerText;
                if (!worksheetName.StartsWith("_"))
                    this.LoadWorksheet(worksheetNode);
            }
        }
        catch (CodecException e1)
        {
            // Only CodecException, including StringTableException, is caught here; XML parse
            // errors and other exceptions reach the caller. Blocks from sheets loaded before the
            // failure stay in tableData.
            Globals.ReportException("error during StringTable creation", e1);
        }
    }

    protected string GetCellText(XmlNode node)
    {
        XmlNode dataNode = node.SelectSingleNode("./ss:Data", xmlNamespaces);
        string text = (dataNode != null) ? dataNode.InnerText : string.Empty;
        return text;
    }

    protected int GetCellIndex(XmlNode node)
    {
        XmlNode indexNode = node.SelectSingleNode("@ss:Index", xmlNamespaces);
        // Returns the zero-based column from ss:Index, or -1 when the cell has no index so the
        // caller keeps its running count.
        return (indexNode != null) ? Convert.ToInt32(indexNode.InnerText) - 1 : -1;
    }

    /// <summary>
    /// On a missing asset or a failed deserialization the error is reported and tableData keeps its
    /// previous value.
    /// </summary>
    public void LoadFromBundle( string bundleName)
    {
        TextAsset asset = AssetBundleManager.LoadBundledAsset((MagicBehaviour)null, bundleName, true) as TextAsset;

        if (asset == null)
        {
            Globals.ReportError("failed to initialize StringTable, asset " + bundleName + " could not be loaded");
            return;
        }
        using (MemoryStream memStream = new MemoryStream(asset.bytes))
        {
            try
            {
                this.tableData = Serializer.Deserialize<App.Serialization.StringTableData>(memStream);
            }
            catch (Exception e)
            {
                Globals.ReportException("failed to initialize StringTable, deserialization of " + bundleName + " failed", e);
                return;
            }
        }
    }

	/// <summary>
	/// Creates or truncates the file before serializing, so a failed serialization does not restore
	/// the old contents. Returns path on success and null when serialization throws; errors opening
	/// the file are not caught here.
	/// </summary>
	public virtual string Save(string path)
	{
		using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
		{
			try {
				Serializer.Serialize<App.Serialization.StringTableData>(stream, this.tableData);
			}
			catch (Exception ex) {
				Globals.ReportException("StringTable.Serialize failed", ex);
				return null;
			}
		}
		return path;
	}

    /// <summary>
    /// Unlike Save, goes through MagicSerializer and returns the bytes instead of writing a file.
    /// </summary>
    public byte[] ToBytes()
	{
		return App.Serialization.MagicSerializer.Serialize(tableData);
	}

    /// <summary>
    /// Derives from CodecException, so the catch in Load reports it instead of letting it
    /// propagate.
    /// </summary>
    protected class StringTableException : CodecException
    {
        public StringTableException(string message): base(message){}
    }
}
