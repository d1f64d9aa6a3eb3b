using System;
using System.Collections;
using System.Web.UI.WebControls;
using MantisLib;
using API = MantisServiceAPI.MantisServiceAPI;

namespace MantisControlsLib
{
	/// <summary>
	/// The item types.
	/// </summary>
	public class TypeListBox : DropDownList
	{
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			FieldValues.Fill(this, FieldValues.Types(), false);
		}
	}

	/// <summary>
	/// The statuses.
	/// </summary>
	public class StatusListBox : DropDownList
	{
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			FieldValues.Fill(this, FieldValues.Statuses(), false);
		}
	}

	/// <summary>
	/// The priorities.
	/// </summary>
	public class PriorityListBox : DropDownList
	{
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			FieldValues.Fill(this, FieldValues.Priorities(), false);
		}
	}

	/// <summary>
	/// The platforms.
	/// </summary>
	public class PlatformListBox : DropDownList
	{
		private bool _bSelectDefault;

		/// <summary>
		/// Set, selects the first platform.
		/// </summary>
		public bool SelectDefault
		{
			get { return _bSelectDefault; }
			set
			{
				_bSelectDefault = value;
				if (value)
					SelectedIndex = 0;
			}
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			FieldValues.Fill(this, FieldValues.Platforms(), false);
		}
	}

	/// <summary>
	/// A project's values, after "(none)" (0): the categories or the milestones.
	/// </summary>
	public abstract class ProjectValuesListBox : DropDownList
	{
		private int _nPID;
		private bool _bSelectDefault;

		protected abstract IEnumerable Values(int nPID);

		/// <summary>
		/// The project whose values are listed, the request's unless set; the selected one stays
		/// selected if the project has it.
		/// </summary>
		public int ProjectID
		{
			get { return _nPID; }
			set
			{
				if (value == _nPID)
					return;
				_nPID = value;
				FieldValues.Fill(this, Values(_nPID), true);
			}
		}

		/// <summary>
		/// Set, selects "(none)".
		/// </summary>
		public bool SelectDefault
		{
			get { return _bSelectDefault; }
			set
			{
				_bSelectDefault = value;
				if (value)
					SelectedValue = "0";
			}
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			_nPID = FieldValues.RequestPID();
			FieldValues.Fill(this, Values(_nPID), true);
		}
	}

	public class CategoriesListBox : ProjectValuesListBox
	{
		protected override IEnumerable Values(int nPID)
		{
			return FieldValues.Categories(nPID);
		}
	}

	public class MilestonesListBox : ProjectValuesListBox
	{
		protected override IEnumerable Values(int nPID)
		{
			return FieldValues.Milestones(nPID);
		}
	}

	/// <summary>
	/// The users of the request's project, after "(none)" (0, nobody).
	/// </summary>
	public class UserDropDownList : DropDownList
	{
		private bool _bSelectDefault;

		/// <summary>
		/// Set, selects "(none)".
		/// </summary>
		public bool SelectDefault
		{
			get { return _bSelectDefault; }
			set
			{
				_bSelectDefault = value;
				if (value)
					SelectedValue = "0";
			}
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			FieldValues.Fill(this, FieldValues.Users(FieldValues.RequestPID()), true);
		}
	}

	/// <summary>
	/// The projects.
	/// </summary>
	public class ProjectDropDownList : DropDownList
	{
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			FieldValues.Fill(this, FieldValues.Projects(), false);
		}
	}

	/// <summary>
	/// The units time is given in.
	/// </summary>
	public class TimeUnitListBox : DropDownList
	{
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			MantisTimeUnit[] units;
			API.ListTimeUnits(out units);
			FieldValues.Fill(this, units, false);
		}
	}

	/// <summary>
	/// The kinds of work a time log entry is for.
	/// </summary>
	public class TimeLogEntryTypeListBox : DropDownList
	{
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			MantisTimeLogType[] types;
			API.ListTimeLogTypes(out types);
			FieldValues.Fill(this, types, false);
		}
	}
}
