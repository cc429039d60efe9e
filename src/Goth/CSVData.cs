/*
 * Turns a CSV text asset into rows for a derived table. The constructor parses at once: it calls
 * BeginParse once with the line count so the subclass can size its storage, then ParseRow for each
 * line whose field count matches the first line's. This all runs inside the base constructor, so
 * derived tables must build their containers in BeginParse rather than in their own constructor
 * bodies, which run after parsing.
 */
using UnityEngine;

namespace Goth
{
    public abstract class CSVData
    {
        private readonly char[] k_lineSeperator = new char[] { '\r', '\n' };
        private const char k_fieldSeperator = ',';

        private int m_numRows;
        private int m_numColumns;

        protected CSVData(TextAsset csvFile)
        {
            Parse(csvFile);
        }

        private void Parse(TextAsset csvFile)
        {
            string[] lines = csvFile.text.Split(k_lineSeperator);

            // The first line, normally the header, sets the field count every row must match, and
            // the row count includes that header line.
            m_numColumns = lines[0].Split(k_fieldSeperator).Length;
            m_numRows = lines.Length;

            BeginParse(m_numRows);

            for (int i = 0; i < m_numRows; ++i)
            {
                string[] data = lines[i].Split(k_fieldSeperator);

                // A row with a different field count is logged and skipped, but the loop index
                // still advances, so later rows keep their line positions as row indices.
                if (data.Length != m_numColumns)
                {
                    Debug.LogErrorFormat("Invalid fields data at row {0}: {1}", i, lines[i]);
                    continue;
                }

                ParseRow(i, data);
            }
        }

        /// <summary>
        /// Tests the row bound first and checks the column only when the row passes, so one call
        /// logs at most one error.
        /// </summary>
        private bool ValidateIndex(int rowIndex, int columnIndex)
        {
            bool validIndex = true;

            if (rowIndex >= m_numRows)
            {
                Debug.LogErrorFormat("Invalid row index {0}, Number of elements = {1}", rowIndex, m_numRows);
                validIndex = false;
            }

            if(validIndex)
            {
                validIndex = ValidateColumnIndex(columnIndex);
            }

            return validIndex;
        }

        private bool ValidateColumnIndex(int columnIndex)
        {
            bool validIndex = true;

            if (columnIndex >= m_numColumns)
            {
                Debug.LogErrorFormat("Invald column index {0}. Number of columns = {1}", columnIndex, m_numColumns);
                validIndex = false;
            }

            return validIndex;
        }

        protected abstract void BeginParse(int numRows);
        protected abstract void ParseRow(int rowIndex, string[] data);
    }
}
