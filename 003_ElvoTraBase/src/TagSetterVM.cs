using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace ElvoTra.Base
{
	public class TagSetterVM : VMBase
	{
        private string addCaption = "Add Tag";
		/// <summary>
		/// Gets or sets the caption of the add button that allows to add a new tag.
		/// </summary>
		public string AddCaption
		{
			get
			{
				return addCaption;
			}
			set
			{
				if (addCaption != value)
				{
					addCaption = value;
					PropChanged(nameof(AddCaption));
				}
			}
		}

        private IEnumerable<NameAndIDVM> availableTags = new List<NameAndIDVM>();
		/// <summary>
		/// Gets or sets the collection of available tags.
		/// </summary>
		public IEnumerable<NameAndIDVM> AvailableTags
		{
			get
			{
				return availableTags;
			}
			set
			{
				// Compares references, so only assigning a new collection notifies. TagSetter
				// always assigns new lists for this reason.
				if (availableTags != value)
				{
					availableTags = value;
					PropChanged(nameof(AvailableTags));
				}
			}
		}

        private IEnumerable<NameAndIDVM> selectedTags = new List<NameAndIDVM>();
		/// <summary>
		/// Gets or sets the collection of currently selected tags.
		/// </summary>
		public IEnumerable<NameAndIDVM> SelectedTags
		{
			get
			{
				return selectedTags;
			}
			set
			{
				// Same as above: changing the current collection in place sends no notification.
				if (selectedTags != value)
				{
					selectedTags = value;
					PropChanged(nameof(SelectedTags));
				}
			}
		}

		/// <summary>
		/// Both commands are assigned by the TagSetter constructor.
		/// </summary>
		public ActionCommand ShowAddTagPopupCommand { get; set; }
		public ActionCommand<NameAndIDVM> UnselectTagCommand { get; set; }
	}

	public class DummyTagSetterVM : TagSetterVM
	{
		public DummyTagSetterVM()
		{
			// All sample tags share ID 0, so ID-based calls treat them as one tag.
			this.SelectedTags = new NameAndIDVM[] { new NameAndIDVM(0, "Ein Tag"), new NameAndIDVM(0, "Noch Ein Tag"), new NameAndIDVM(0, "Ein Tag mit ewig langem namen gell") };
		}
	}
}
