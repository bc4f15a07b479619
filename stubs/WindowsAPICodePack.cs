// Stand-in for the Windows API Code Pack's shell and taskbar parts (jump list, taskbar
// progress), which no registry serves: only the members MainForm calls. The Windows 7 taskbar
// is not there, so IsPlatformSupported is false and MainForm leaves the rest alone.
using System.Collections.Generic;

namespace Microsoft.WindowsAPICodePack.Shell
{
	public struct IconReference
	{
		public IconReference(string moduleName, int resourceId)
		{
			ModuleName = moduleName;
			ResourceId = resourceId;
		}

		public string ModuleName { get; }

		public int ResourceId { get; }
	}
}

namespace Microsoft.WindowsAPICodePack.Taskbar
{
	using Microsoft.WindowsAPICodePack.Shell;

	public enum TaskbarProgressBarState
	{
		NoProgress,
		Indeterminate,
		Normal,
		Error,
		Paused
	}

	public class TaskbarManager
	{
		public static bool IsPlatformSupported
		{
			get { return false; }
		}

		public static TaskbarManager Instance { get; } = new TaskbarManager();

		public TaskbarProgressBarState ProgressState { get; private set; }

		public int ProgressValue { get; private set; }

		public int ProgressMaximum { get; private set; }

		public void SetProgressState(TaskbarProgressBarState state)
		{
			ProgressState = state;
		}

		public void SetProgressValue(int currentValue, int maximumValue)
		{
			ProgressValue = currentValue;
			ProgressMaximum = maximumValue;
		}
	}

	public class JumpListLink
	{
		public JumpListLink(string pathValue, string titleValue)
		{
			Path = pathValue;
			Title = titleValue;
		}

		public string Path { get; }

		public string Title { get; }

		public string Arguments { get; set; }

		public IconReference IconReference { get; set; }
	}

	public class JumpListCustomCategory
	{
		public JumpListCustomCategory(string categoryName)
		{
			Name = categoryName;
		}

		public string Name { get; }

		public List<JumpListLink> Items { get; } = new List<JumpListLink>();

		public void AddJumpListItems(params JumpListLink[] items)
		{
			Items.AddRange(items);
		}
	}

	public class JumpList
	{
		public List<JumpListCustomCategory> Categories { get; } = new List<JumpListCustomCategory>();

		public List<JumpListLink> UserTasks { get; } = new List<JumpListLink>();

		public static JumpList CreateJumpList()
		{
			return new JumpList();
		}

		public void AddCustomCategories(params JumpListCustomCategory[] customCategories)
		{
			Categories.AddRange(customCategories);
		}

		public void AddUserTasks(params JumpListLink[] tasks)
		{
			UserTasks.AddRange(tasks);
		}

		/// <summary>
		/// Would hand the list to the taskbar; there is none here.
		/// </summary>
		public void Refresh()
		{
		}
	}
}
