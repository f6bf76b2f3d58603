/*
 * Parses tag-length-value encoded byte data, where bit 0x20 of the first tag byte marks a
 * constructed element whose contents are themselves a sequence of elements. SkipTag, ReadLength
 * and OpenDockingPane share a single read position to step through each element header.
 * CheckDialog builds a generic element tree with a depth limit. HideDisk builds a typed tree,
 * picking a node class from the tag and recursing only into constructed elements.
 */
using System;
using System.Collections.Generic;

namespace Mivoza.Pdf.NetStandard
{
	internal class PackageFactory
	{
		/// <summary>
		/// The top-level call begins at depth zero; a childUrl of zero or less yields an empty
		/// list.
		/// </summary>
		internal static List<VectorDesigner> CheckDialog(byte[] lastNames, int childUrl)
		{
			List<VectorDesigner> list = new List<VectorDesigner>();
			CheckDialog(lastNames, list, 0, childUrl);
			return list;
		}

		private static void CheckDialog(byte[] lastNames, List<VectorDesigner> childUrl, int queryToken, int lineSet)
		{
			// Stops recursion once the depth limit is reached, so deeper constructed elements are
			// kept only as raw bytes.
			if (queryToken >= lineSet)
			{
				return;
			}
			int num = 0;
			int num2 = 0;
			while (num < lastNames.Length)
			{
				bool flag = (lastNames[num] & 0x20) != 0;
				num = SkipTag(lastNames, num, lastNames.Length);
				// The tag value is the big-endian number formed from all header tag bytes, between
				// num2 and the position after the tag.
				int argType = OpenDockingPane(lastNames, num2, num - num2);
				int num5 = ReadLength(lastNames, ref num, lastNames.Length);
				num += num5;
				// The copy spans the whole element, header included. For example, 30 03 followed
				// by three content bytes gives tag 0x30, length 3, header length 5-3-0=2, and a
				// 5-byte array.
				byte[] array2 = new byte[num - num2];
				Array.Copy(lastNames, num2, array2, 0, num - num2);
				VectorDesigner item = new VectorDesigner(argType, num5, num - num5 - num2, array2);
				childUrl.Add(item);
				if (flag)
				{
					// Children are parsed from the item's own bytes into the item's own list, one
					// level deeper.
					CheckDialog(item.ProcessControl, item.IncreaseTreeNode, queryToken + 1, lineSet);
				}
				num2 = num;
			}
		}

		/// <summary>
		/// A low-five-bit value of 31 means the tag number continues in following bytes, each with
		/// bit 0x80 set except the last. The return value is the index just past the tag.
		/// </summary>
		private static int SkipTag(byte[] data, int pos, int end)
		{
			if ((data[pos] & 0x1F) == 31)
			{
				do
				{
					pos++;
					if (pos >= end)
					{
						throw new ArgumentOutOfRangeException("data");
					}
				}
				while ((data[pos] & 0x80) != 0);
			}
			return pos + 1;
		}

		private static int ReadLength(byte[] data, ref int pos, int end)
		{
			if (pos >= end)
			{
				throw new ArgumentOutOfRangeException("data");
			}
			int length;
			// Long form: the low five bits give how many following bytes hold the length. For
			// example, 82 01 00 gives count 2, length 256, and the position moves forward by 3.
			if ((data[pos] & 0x80) != 0)
			{
				int count = data[pos] & 0x1F;
				if (count > end - pos - 1)
				{
					throw new ArgumentOutOfRangeException("data");
				}
				length = OpenDockingPane(data, pos + 1, count);
				pos += count + 1;
			}
			else
			{
				length = data[pos];
				pos++;
			}
			// Rejects lengths that would run past the end of the current range, so the callers'
			// later copies and recursion stay inside the buffer.
			if (length < 0 || length > end - pos)
			{
				throw new ArgumentOutOfRangeException("data");
			}
			return length;
		}

		/// <summary>
		/// Folds queryToken bytes into an int in big-endian order. For example, 01 02 gives 258.
		/// </summary>
		private static int OpenDockingPane(byte[] lastNames, int childUrl, int queryToken)
		{
			int num = 0;
			for (int num2 = 0; num2 < queryToken; num2++)
			{
				num = (num << 8) | lastNames[childUrl + num2];
			}
			return num;
		}

		internal static List<RegistryCollection> HideDisk(byte[] lastNames)
		{
			List<RegistryCollection> list = new List<RegistryCollection>();
			HideDisk(lastNames, 0, lastNames.Length, list);
			return list;
		}

		internal static void HideDisk(byte[] lastNames, int childUrl, int queryToken, List<RegistryCollection> lineSet)
		{
			// Written so the bounds check cannot overflow: the start is compared against Length
			// minus the count, not start plus count against Length.
			if (childUrl < 0 || queryToken < 0 || childUrl > lastNames.Length - queryToken)
			{
				throw new ArgumentOutOfRangeException("queryToken");
			}
			int end = childUrl + queryToken;
			int num = childUrl;
			int num2 = childUrl;
			while (num < end)
			{
				bool flag = (lastNames[num] & 0x20) != 0;
				num = SkipTag(lastNames, num, end);
				AssemblyCollection argType = (AssemblyCollection)OpenDockingPane(lastNames, num2, num - num2);
				if (flag)
				{
					// Clears the constructed bit (-33 is ~0x20) so that primitive and constructed
					// forms of the same tag reach the same switch case.
					argType &= (AssemblyCollection)(-33);
				}
				int num5 = ReadLength(lastNames, ref num, end);
				int num3 = num;
				num += num5;
				// Only a constructed element of the two named kinds gets its contents parsed; a
				// primitive one is added as an empty node.
				switch (argType)
				{
				case AssemblyCollection.fontCache:
				{
					ConnectionContext connectionContext = new ConnectionContext();
					lineSet.Add(connectionContext);
					if (flag)
					{
						HideDisk(lastNames, num3, num5, connectionContext.FormatAddin);
					}
					break;
				}
				case AssemblyCollection.keywordsHandle:
				{
					ActionList list = new ActionList();
					lineSet.Add(list);
					if (flag)
					{
						HideDisk(lastNames, num3, num5, list.FormatAddin);
					}
					break;
				}
				default:
					// Constructed tags with bit 0x80 set become EmulatorStack nodes that keep the
					// low four bits of the tag, and their contents are always parsed.
					if (flag && (argType & (AssemblyCollection)128) == (AssemblyCollection)128)
					{
						EmulatorStack item2 = new EmulatorStack((int)argType & 0xF);
						lineSet.Add(item2);
						HideDisk(lastNames, num3, num5, item2.FormatAddin);
					}
					else
					{
						// Any other element is kept whole as raw bytes, header included, from num2
						// to the end of its contents.
						byte[] array2 = new byte[num - num2];
						Array.Copy(lastNames, num2, array2, 0, num - num2);
						ComponentScope item = new ComponentScope(array2);
						lineSet.Add(item);
					}
					break;
				}
				num2 = num;
			}
		}
	}
}
