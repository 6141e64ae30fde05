/*
 * Builds the text provider and loads its language files for one localisation folder, one file per
 * ResourceFiles key. The sync and async loaders walk the same keys and build each path with
 * GetResourcePath. A file that throws is reported through IExceptionHandler and the loop goes on
 * to the next key. The taskResult field carries each error to the handler and is replaced right
 * after.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Localization;
using MvvmCross.Plugin.JsonLocalization;
using Tortenix.Core.UI;
using static Tortenix.Core.Utils.Enums;
using Tortenix.Core.ViewModels;

namespace Tortenix.Core.ApplicationObjects
{
	/// <summary>
	/// Loads every entry of ResourceFiles from root/folder/key.json into one LocalTextProvider
	/// under the namespace key "Tortenix".
	/// </summary>
	public class TextProviderBuilder : IMvxTextProviderBuilder
	{
		private readonly string _generalNamespaceKey;
		private readonly string _rootDirectoryFolder;
		private readonly LocalTextProvider _textProvider;

		private TaskResult<bool> taskResult = new TaskResult<bool>();

		private void TaskResultHandling(bool printException = false, bool showMessgeBox = true, bool confirm = false, Action okClicked = null, Action cancelClicked = null, bool rethrowException = false)
		{
			Mvx.IoCProvider.Resolve<Services.Interfaces.IExceptionHandler>().TaskResultHandling(taskResult, printException, showMessgeBox, confirm, okClicked, cancelClicked, rethrowException);
			// A fresh result keeps one file's error from being reported again with the next
			// failure.
			taskResult = new TaskResult<bool>();
		}

		public async Task LoadResourcesAsync(string whichLocalisationFolder)
		{
			foreach (var kvp in ResourceFiles)
			{
				try
				{
					await _textProvider.LoadJsonFromResourceAsync(_generalNamespaceKey, kvp.Key, GetResourcePath(whichLocalisationFolder, kvp.Key));
				}
				catch (Exception ex)
				{
					// The empty stack trace makes SetError fetch one from IExceptionHandler.
					// Because a message is given, no default error text is looked up.
					taskResult.SetError(ErrorCode.OTHER_ERROR, $"Language file could not be loaded for {whichLocalisationFolder}.{kvp.Key} - {ex}", "");
					TaskResultHandling();
				}
			}
		}

		private string GetResourcePath(string whichLocalisationFolder, string key)
		{
			// Example: root "Lang", folder "de" and key "shared" give Lang/de/shared.json, with
			// the platform's path separator.
			return Path.Combine(Path.Combine(_rootDirectoryFolder, whichLocalisationFolder), $"{key}.json");
		}

		public void LoadResources(string whichLocalisationFolder)
		{
			foreach (var kvp in ResourceFiles)
			{
				try
				{
					_textProvider.LoadJsonFromResource(_generalNamespaceKey, kvp.Key, GetResourcePath(whichLocalisationFolder, kvp.Key));
				}
				catch (Exception ex)
				{
					taskResult.SetError(ErrorCode.OTHER_ERROR, $"Language file could not be loaded for {whichLocalisationFolder}.{kvp.Key} - {ex}", "");
					TaskResultHandling();
				}
			}
		}

		public IMvxTextProvider TextProvider => _textProvider;

		public TextProviderBuilder(string rootDirectoryFolder)
		{
			_generalNamespaceKey = "Tortenix";
			_rootDirectoryFolder = rootDirectoryFolder;
			_textProvider = new LocalTextProvider(maskErrors: true);
		}

		protected IDictionary<string, string> ResourceFiles
		{
			get
			{
				// A new dictionary is built on every read, so changes a caller makes to it do not
				// persist.
				var files = new Dictionary<string, string>();

				files.Add("shared", "shared");
				return files;
			}
		}
	}
}
