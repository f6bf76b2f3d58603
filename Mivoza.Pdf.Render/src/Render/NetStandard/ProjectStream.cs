/*
 * Keeps doubles in a growable array that is read from both ends. Push adds values on top, and Pop
 * and Peek work on the top. PopPush takes the oldest remaining value from the bottom. Count and
 * the indexer see only the span between the two indices, and both indices reset when that span
 * empties.
 */
using System;

namespace Mivoza.Pdf.Render.NetStandard
{


	internal class ProjectStream
	{


		internal ProjectStream(): this(128)
		{

		}


		internal ProjectStream(int length): this(length, false)
		{

		}

		
		internal ProjectStream(int length, bool freezeFlag)
		{
			// An empty stack has stackPointer -1 and stackPointerPush 0, which gives Count 0;
			// Clear restores exactly this state.
			stack = new double[length];
			stackPointer = -1;
			stackPointerPush = 0;

			this.freezeFlag = freezeFlag;
		}


		internal int Count
		{
			get { return stackPointer - stackPointerPush + 1; }
		}


		internal void Push(double value)
		{
			if (stackPointer + 1 >= stack.Length)
			{
				// The array grows by a fixed 128 slots, and slots already passed by PopPush stay
				// allocated until the span empties.
				double[] new_stack = new double[stack.Length + 128];
				Array.Copy(stack, 0, new_stack, 0, stack.Length);
				stack = new_stack;
			}

			stackPointer++;
			stack[stackPointer] = value;
		}


		internal double Peek()
		{
			if (Count == 0)
				return 0;

			return stack[stackPointer];
		}


		internal double Pop()
		{
			if (Count == 0)
				return 0;

			double result = stack[stackPointer];
			stackPointer--;

			// Resetting both indices once empty lets later pushes reuse slots from index 0.
			if (this.Count == 0)
				Clear();

			return result;
		}


		internal double PopPush()
		{
			if (Count == 0)
				return 0;

			double result = stack[stackPointerPush];
			stackPointerPush++;

			if (this.Count == 0)
				Clear();

			return result;
		}


		internal void Clear()
		{
			stackPointer = -1;
			stackPointerPush = 0;
		}


		internal double this[int index]
		{
			get
			{
				// Index 0 is the oldest value that PopPush has not yet taken.
				return stack[index + stackPointerPush];
			}
		}


		internal void Rotate(int argumentNumber, int shiftValue)
		{
			if (argumentNumber == 0 || shiftValue == 0 || shiftValue % argumentNumber == 0)
				return;

			shiftValue = shiftValue % argumentNumber;

			double[] shiftedData = new double[argumentNumber];
			// For a, b, c with c on top, a shift of 1 gives c, a, b and a shift of -1 gives b, c,
			// a; C# % keeps the sign, so -4 acts as -1.
			if (shiftValue > 0)
			{
				int shiftedIndex = shiftValue;
				for (int i = 0; i < argumentNumber; i++)
				{
					shiftedData[shiftedIndex] = stack[stackPointer - argumentNumber + 1 + i];
					shiftedIndex++;

					if (shiftedIndex >= shiftedData.Length)
						shiftedIndex = 0;
				}
			}
			else
			{
				int shiftedIndex = shiftedData.Length + shiftValue - 1;
				for (int i = argumentNumber - 1; i >= 0; i--)
				{
					shiftedData[shiftedIndex] = stack[stackPointer - (argumentNumber - 1 - i)];
					shiftedIndex--;

					if (shiftedIndex < 0)
						shiftedIndex = shiftedData.Length - 1;
				}
			}

			Array.Copy(shiftedData, 0, stack, stackPointer - shiftedData.Length + 1, shiftedData.Length);
		}


		private bool freezeFlag;
		private double[] stack;
		private int stackPointer;
		private int stackPointerPush;

	} //ProjectStream

} //namespace Mivoza.Pdf.Render.NetStandard
