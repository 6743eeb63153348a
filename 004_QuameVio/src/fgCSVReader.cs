using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class fgCSVReader
{
    // callback that LoadFromString() uses to process CSV lines
    public delegate void ReadLineDelegate (int line_index, List<string> line);
    
    /// <summary>Parses a .csv file. Each time it finishes reading a line,
    /// it will call the provided callback.</summary>
    /// <remarks>See fgCSVReader.cs for more information, such as how to use
    /// commas and quote marks within a value.</remarks>
    /// <param name="file_name">The file to parse.</param>
    /// <param name="line_reader">The callback to invoke for each line.</param>
    public static void LoadFromFile(string file_name, ReadLineDelegate line_reader)
    {
        string file_contents = File.ReadAllText(file_name);
        LoadFromString(file_contents,line_reader);
    }
    public static void LoadFromString(string file_contents, ReadLineDelegate line_reader)
    {
        // Append an extra newline to the end to store the final value and process the final line.
        file_contents = file_contents.Trim() + '\n';
        
        int file_length = file_contents.Length;
        int position = 0;
        List<string> current_line = new List<string>();
        int current_line_index = 0;
        
        // Used to sanitize quoted values by converting the wrapped double quotes into singles.
        StringBuilder line_value = new StringBuilder(string.Empty);
        bool qual_is_open = false;
        
        while(position < file_length)
        {
            // position already points past c here. file_contents[position] in the quote case is
            // therefore the character after the quote.
            char c = file_contents[position++];

            switch (c) {
            case '"':
                // Quote sanitation stuff. Based off the first reply here:
                // http://stackoverflow.com/questions/1757065/java-splitting-a-comma-separated-string-but-ignoring-commas-in-quotes
                if (!qual_is_open)
                {
                    // Opening quote
                    qual_is_open = true;
                }
                else if (position == file_length)
                {
                    // Closing double quote because we've reached the end of file contents
                    qual_is_open = false;
                }
                else if (file_contents[position] == '"')
                {
                    // Sanitize the value by appending one of the quote marks as a literal character and skipping the next one.
                    line_value.Append("\"");
                    position += 1;
                }
                else
                {
                    // Closing quote
                    qual_is_open = false;
                }
                break;
                
                

            case ',':
            	// Two scenarios
            	//		1) comma inside a quote, so currency amounts are okay
            	//		2) just a comma, so skip it
            	if(qual_is_open)
            	{
            		// add the comma to the current value
                	line_value.Append(',');
            	}
            	else
            	{
	                // Comma means move to the next value
	                current_line.Add(line_value.ToString());
	                line_value.Length = 0; // Clears the string for re-use. Supposedly faster than making a new one.
            	}
                break;



            case '\n':
                // If we're not inside quotes, it means we're at the end of the line.
                if (!qual_is_open)
                {
                	current_line.Add(line_value.ToString());
	                line_value.Length = 0;
                    // The callback gets the same list instance for every line, and it is cleared
                    // right after. A caller that keeps the list must copy it.
                    line_reader(current_line_index++,current_line);
                    current_line.Clear();
                }
                else
                {
                    // When inside quotes, include the newlines as literal characters
                    line_value.Append(c);
                }
                break;



            // Every '\r' is dropped, including any inside quoted values.
            case '\r':
                // Skip these, because \n should be on all platforms
                break;


            default:
                line_value.Append(c);
                break;
            }
        }
    }
}
