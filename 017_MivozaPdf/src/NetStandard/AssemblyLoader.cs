using System;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
	class AssemblyLoader
	{
		protected string fileName;

		internal AssemblyLoader(string fileName)
		{
			this.fileName = fileName;
		}

		internal ActivatorDictionary UpdateRegistry(Stream stream)
		{
			DockingPaneCollection reader = new DockingPaneCollection(stream);
			QueueStack header = this.ReadHeader(reader);
			MemoryConverter extendedMetrics = this.ReadExtendedMetrics(reader, (long)header.childColor);
			string faceName = this.ReadFaceName(reader, (long)header.timerCount);
			if (faceName == "")
			{
				int start = this.fileName.LastIndexOf("\\");
				start = ((start == -1) ? 0 : (start + 1));
				int end = this.fileName.LastIndexOf(".");
				end = ((end == -1) ? this.fileName.Length : end);
				faceName = this.fileName.Substring(start, end - start);
			}
			int[] widths = this.ReadWidths(reader, (long)header.currentSyncObject, header.rootData, header.activeColor);
			ActivatorDictionary activatorDictionary = new ActivatorDictionary();
			activatorDictionary.SplitSelection = faceName;
			bool fixedPitch = (header.rootQuery & 1) == 1 || header.messageAvailable == header.previousMessage;
			activatorDictionary.CloseActivator = fixedPitch;
			activatorDictionary.DisableForm = header.nodePosition;
			activatorDictionary.GenerateDomain = extendedMetrics.variableCache;
			activatorDictionary.RemovePlugin = extendedMetrics.categoryDisposed;
			activatorDictionary.FormatDrive = new double[]
			{
				activatorDictionary.CloseActivator ? -20.0 : -100.0,
				-(extendedMetrics.categoryDisposed + 5),
				header.previousMessage + 10,
				header.nodePosition + 5
			};
			activatorDictionary.SortPciture = (double)(extendedMetrics.parentColor / 10f);
			activatorDictionary.DeployReference = 80.0;
			activatorDictionary.SelectConfig = extendedMetrics.variableLength;
			activatorDictionary.PublishDirectory = header.rootData;
			activatorDictionary.ToggleSelection = header.activeColor;
			double spaceWidth = 0.0;
			for (int i = header.rootData; i <= header.activeColor; i++)
			{
				activatorDictionary.ProcessXmlFile[i] = (double)widths[i - header.rootData];
				if (i == 32)
				{
					spaceWidth = widths[i - header.rootData];
				}
			}
			activatorDictionary.ViewAssistant = spaceWidth;
			return activatorDictionary;
		}

		private QueueStack ReadHeader(CommandConverter reader)
		{
			return new QueueStack
			{
				lastVariable = reader.SearchPlugin(),
				valuesPosition = reader.UpdateAspect(),
				variableCache = reader.SplitControl(60),
				variableLength = reader.SearchPlugin(),
				userDataID = reader.SearchPlugin(),
				categoryDisposed = reader.SearchPlugin(),
				parentColor = reader.SearchPlugin(),
				nodePosition = reader.SearchPlugin(),
				sessionCollection = reader.SearchPlugin(),
				activeOptions = reader.SearchPlugin(),
				timerAvailable = (byte)reader.CopyStream(),
				activeTimer = (byte)reader.CopyStream(),
				uriMap = (byte)reader.CopyStream(),
				firstCategory = reader.SearchPlugin(),
				fontHeader = (byte)reader.CopyStream(),
				filterInitialized = reader.SearchPlugin(),
				currentId = reader.SearchPlugin(),
				rootQuery = (byte)reader.CopyStream(),
				messageAvailable = reader.SearchPlugin(),
				previousMessage = reader.SearchPlugin(),
				rootData = (byte)reader.CopyStream(),
				activeColor = (byte)reader.CopyStream(),
				nextFilter = (byte)reader.CopyStream(),
				logHeader = (byte)reader.CopyStream(),
				containerHeader = reader.SearchPlugin(),
				optionsHeader = reader.UpdateAspect(),
				activeVariable = reader.UpdateAspect(),
				wrapperInitialized = reader.UpdateAspect(),
				nameAvailable = reader.UpdateAspect(),
				managerSet = reader.SearchPlugin(),
				childColor = reader.UpdateAspect(),
				currentSyncObject = reader.UpdateAspect(),
				wrapperInstance = reader.UpdateAspect(),
				previousUserData = reader.UpdateAspect(),
				generatorCount = reader.UpdateAspect(),
				timerCount = reader.UpdateAspect()
			};
		}

		private MemoryConverter ReadExtendedMetrics(CommandConverter reader, long offset)
		{
			reader.CopyAction.Seek(offset, SeekOrigin.Begin);
			return new MemoryConverter
			{
				lastVariable = reader.SearchPlugin(),
				valuesPosition = reader.SplitControl(12),
				variableCache = reader.SearchPlugin(),
				variableLength = reader.SearchPlugin(),
				userDataID = reader.SearchPlugin(),
				categoryDisposed = reader.SearchPlugin(),
				parentColor = reader.BuildBuilder(),
				nodePosition = reader.BuildBuilder(),
				sessionCollection = reader.BuildBuilder(),
				activeOptions = reader.BuildBuilder(),
				timerAvailable = reader.BuildBuilder(),
				activeTimer = reader.BuildBuilder(),
				uriMap = reader.BuildBuilder()
			};
		}

		private string ReadFaceName(CommandConverter reader, long offset)
		{
			reader.CopyAction.Seek(offset, SeekOrigin.Begin);
			byte[] buffer = reader.SplitControl(256);
			int length = 0;
			while (length < 256 && buffer[length] != 0)
			{
				length++;
			}
			return FunctionQueue.DeployMenuItem.DisconnectServer(buffer, 0, length);
		}

		private int[] ReadWidths(CommandConverter reader, long offset, byte firstChar, byte lastChar)
		{
			int[] widths = new int[lastChar - firstChar + 1];
			reader.CopyAction.Seek(offset, SeekOrigin.Begin);
			for (int i = 0; i < widths.Length; i++)
			{
				widths[i] = reader.SearchPlugin();
			}
			return widths;
		}
	}
}
