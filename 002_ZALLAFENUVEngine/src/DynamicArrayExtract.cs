using System;

namespace ZALLAFEN.UV.Engine
{
	public class DynamicArrayExtract
	{
        #region Character Representations

        /// <summary>
        /// Delimiters from high to low: am 254, vm 253, sm 252, tm 251.
        /// </summary>
        static public char am = Convert.ToChar(254);
        static public char vm = Convert.ToChar(253);
        static public char tm = Convert.ToChar(251);
        static public char sm = Convert.ToChar(252);

        #endregion
        /// <summary>
		/// Method to extract a value from a dynamic array based on a function and contents.
		/// </summary>
		/// <param name="function">String function to execute</param>
		/// <param name="dynArray">Contents of the dynamic array</param>
		/// <returns>Value extracted from the dynamic array.</returns>
		public string parseArrayForValue(String function, String dynArray)
		{
			string[] funcParse;
			string funcData;
			string[] strPositions;
			int[] intPositions;
			int a;

			// Turning ")" into "(" makes a call like "X(2,1)" split into exactly three parts, with
			// the positions in the middle one.
			String bracketed = function.Replace(")", "(");
			funcParse = bracketed.Split('(');
		
			// Any other shape returns the whole dynamic array unchanged.
			if (funcParse.Length != 3)
			{
				return dynArray;
			}
			else
			{
				funcData = funcParse[1];
			
				strPositions = funcData.Split(',');
				intPositions = new int[strPositions.Length];

				for (a = 0; a < strPositions.Length; a++)
				{
					try
					{
						// A single position that fails to parse makes the whole result an empty
						// string.
						intPositions[a] = Int32.Parse(strPositions[a]);
					}
					catch
					{
						return "";
					}
				}
				return getValueFromArray(dynArray, intPositions);
			}
		}

		#region Raise/Lower

		public static String lower(String data)
		{
			int counter;

			// Shifts each mark from 240 to 255 down one level, so 254 becomes 253; ascending order
			// keeps a character from being moved twice.
			for (counter = 240; counter <= 255; counter++)
			{
				data = data.Replace((char)counter, (char)(counter - 1));
			}

			return data;
		}

		public static String raise(String data)
		{
			int counter;

			// Inverse of lower, run in descending order so 253 becomes 254 without first being
			// moved up by a lower step; 255 also moves to 256.
			for (counter = 255; counter >= 240; counter--)
			{
				data = data.Replace((char)counter, (char)(counter + 1));
			}

			return data;
		}
		#endregion
		/// <summary>
		/// Method to join data.
		/// </summary>
		/// <param name="dynArray">Array to be joined</param>
		/// <param name="delimiter">Value to break the arrays with.</param>
		/// <returns>The contents of string array.</returns>
		public static String join(String[] dynArray, String delimiter)
		{
			int counter;
			String joined = "";

			for (counter = 0; counter < dynArray.Length; counter++)
			{
				if (counter > 0)
				{
					joined += delimiter;
				}

				joined += dynArray[counter];
			}

			return joined;
		}
		/// <summary>
		/// Method to initialize a strign array.
		/// </summary>
		/// <param name="myArray">The array to be initialized.</param>
		/// <returns>The array Initialized.</returns>
		private static String[] initializeStringArray(String[] myArray)
		{
			int counter;

			for (counter = 0; counter < myArray.Length; counter++)
			{
				myArray[counter] = "";
			}

			return myArray;
		}
		/// <summary>
		/// Method to retrieve a sub array.
		/// </summary>
		/// <param name="myArray">The array to retrive from.</param>
		/// <param name="fromPos">The position to retirve from.</param>
		/// <returns>The retrieved array.</returns>
		private static int[] subArray(int[] myArray, int fromPos)
		{
			int counter;
			// fromPos must not exceed myArray.Length, or the array size is negative.
			int[] result = new int[myArray.Length - fromPos];

			for (counter = fromPos; counter < myArray.Length; counter++)
			{
				result[counter - fromPos] = myArray[counter];
			}

			return result;
		}
		/// <summary>
		/// Method to retrieve the value from the array.
		/// </summary>
		/// <param name="record">The string to retrieve from.</param>
		/// <param name="pos">The position to retrieve value from.</param>
		/// <returns>The retrieved value.</returns>
		public static String getValueFromArray(String record, int[] pos)
		{
			String[] currentValue = record.Split(am);

			// Positions are 1-based; a position past the end or below 1 gives an empty string
			// instead of throwing.
			if ((currentValue.Length < pos[0]) || (pos[0] < 1))
			{
				return "";
			}

			if (pos.Length > 1)
			{
				// Deeper levels are read by raising the field's marks one level so the next call
				// can split on am again; with {2,3} the third value of field 2 is returned.
				String temp = currentValue[pos[0] - 1];
				int[] remaining = subArray(pos, 1);

				if (temp != "")
				{
					temp = raise(temp);
				}
				return getValueFromArray(temp, remaining);
			}
			else
			{
				return currentValue[pos[0] - 1];
			}
		}
		/// <summary>
		/// Method to set the value of an array.
		/// </summary>
		/// <param name="record">The array to set value in.</param>
		/// <param name="nodeValue">The value to set.</param>
		/// <param name="pos">The position within the array to set.</param>
		/// <returns>The data set in the array.</returns>
		public static String setValueInArray(String record, String nodeValue, int[] pos)
		{
			String[] currentValue, tempArray;

			currentValue = record.Split(am);
		
			if (pos[0] < 1)
			{
				throw new Exception("Invalid set position specified for dynamic array.");
			}
		
			// A position past the end pads with empty fields, so setting position 5 in a two-field
			// record gives five fields.
			if (currentValue.Length < pos[0])
			{
				tempArray = new String[pos[0]];
				tempArray = initializeStringArray(tempArray);
				currentValue.CopyTo(tempArray, 0);
				currentValue = tempArray;
			}

			if (pos.Length > 1)
			{
				String temp = currentValue[pos[0] - 1];
				int[] remaining = subArray(pos, 1);
				string newValue;
		
				if (temp != "")
				{
					temp = raise(temp);
				}
				newValue = setValueInArray(temp, nodeValue, remaining);
				// The nested result is lowered back to its own level before being stored in the
				// field.
				currentValue[pos[0] - 1] = lower(newValue);
				return join(currentValue, am.ToString());
			}
			else
			{
				currentValue[pos[0] - 1] = nodeValue;
				return  join(currentValue, am.ToString());
			}
		}
		/// <summary>
		/// Method to delete a field.
		/// </summary>
		/// <param name="valueString">The field to be deleted.</param>
		/// <returns>Result after deleting field.</returns>
		public static String deleteField(String valueString)
		{
			String value = String.Empty;
			int fpos = valueString.IndexOf(am);

			if (fpos > -1)
			{
				// Drops the first field and its am; input without an am is a single field, so
				// nothing is left.
				value = valueString.Remove(0, fpos + 1);
			}

			return value;
		}

		/// <summary>
		/// Method to get the count of values in an array.
		/// </summary>
		/// <param name="array">The array to get count of values from.</param>
		/// <param name="pos">The position within the array to evaluate.</param>
		/// <returns>The number of values found in the array at the evaluated position.</returns>
		public static int Count(String array, int[] pos)
		{
			String val = getValueFromArray(array, pos);
			// An empty or missing value still counts as 1, because splitting an empty string gives
			// one element.
			return val.Split(vm).Length;  // return number of "values" in array
		}
	}
}
