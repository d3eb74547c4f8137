namespace Core
{
    /// <summary>
    /// An extra string table added to the main one (see StringTable.AddTable): an id that the main table lacks is
    /// looked up here.
    /// </summary>
    public class StringTable2 : StringTableBase
    {
        public string Get(string id)
        {
            // With no table loaded, every id is reported as not found.
            if (tableData == null)
            {
                return null;
            }

            // Blocks are searched in order, so an id found in several blocks yields the first
            // block's text.
            foreach (StringTableBlock block in tableData.Blocks)
            {
                string text;
                if (block.Values.TryGetValue(id, out text))
                {
                    return text;
                }
            }

            return null;
        }
    }
}
