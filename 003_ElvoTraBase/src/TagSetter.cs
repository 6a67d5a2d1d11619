/*
 * Keeps the selected tags, taken from a list of available tags, in a TagSetterVM and raises
 * OnTagSelectionChanged when the selection changes. Callers pass tag IDs, which are mapped back to
 * the available NameAndIDVM objects, so IDs with no available tag are dropped. Every change
 * assigns a new list, so the view model raises its change notification.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ElvoTra.Base
{
	public class TagSetter
	{
		public TagSetterVM VM { get; } = new TagSetterVM();
		public event Action OnTagSelectionChanged;

		public TagSetter()
		{
			VM.ShowAddTagPopupCommand = new ActionCommand(() => showAddTagPopup());
			VM.UnselectTagCommand = new ActionCommand<NameAndIDVM>((x) => UnselectTagAndSendEvent(x.ID));
		}

		public void SetAvailableTags(IEnumerable<NameAndIDVM> aAvailableTags)
		{
			VM.AvailableTags = aAvailableTags;
			// Keeps only those earlier selections whose IDs still exist, now as the new objects.
			// This raises no event.
			VM.SelectedTags = aAvailableTags.Where(x => VM.SelectedTags.Any(y => y.ID == x.ID)).ToList();
		}

		public void SetSelectedTags(IEnumerable<int> aTagIDs)
		{
			VM.SelectedTags = VM.AvailableTags.Where(x => aTagIDs.Contains(x.ID)).ToList();
		}

		public void SetSelectedTagsSendEvent(IEnumerable<int> aTagIDs)
		{
			SetSelectedTags(aTagIDs);
			OnTagSelectionChanged?.Invoke();
		}

		public int[] GetSelectedTagIDs()
		{
			return VM.SelectedTags.Select(x => x.ID).ToArray();
		}

		public void ToggleTagSendEvent(int aTagID)
		{
			// SingleOrDefault throws if two available tags share an ID.
			var tagToToggle = VM.AvailableTags.SingleOrDefault(x => x.ID == aTagID);
			if (tagToToggle == null) return;

			var currrentlySelectedIDs = GetSelectedTagIDs();
			if(currrentlySelectedIDs.Contains(tagToToggle.ID))
			{
				var toSetIDs = currrentlySelectedIDs.Where(x => tagToToggle.ID != x).ToList();
				this.SetSelectedTagsSendEvent(toSetIDs);
			}
			else
			{
				var toSetIDs = currrentlySelectedIDs.Append(tagToToggle.ID).ToList();
				this.SetSelectedTagsSendEvent(toSetIDs);
			}
		}

		private void showAddTagPopup()
		{
			// The chosen name is looked up with First, so with duplicate display names the first
			// matching tag is added.
			TextSearchPopup.OpenPopup(aName => addTag(VM.AvailableTags.First(x => x.DisplayName == aName)), getTagsNotSelected().Select(x => x.DisplayName).ToList(), null, TextSearchPopup.FavoritesKind.NoFavorites, null);
		}

		private IEnumerable<NameAndIDVM> getTagsNotSelected()
		{
			// Contains compares NameAndIDVM instances with their Equals, not by ID.
			return VM.AvailableTags.Where(x => !VM.SelectedTags.Contains(x)).ToList();
		}

		private void addTag(NameAndIDVM aSelectedTagVM)
		{
			var newSelectedTags = VM.SelectedTags.ToList();
			if (!newSelectedTags.Contains(aSelectedTagVM))
			{
				newSelectedTags.Add(aSelectedTagVM);
				VM.SelectedTags = newSelectedTags;
				OnTagSelectionChanged?.Invoke();
			}
		}

		public void UnselectTagAndSendEvent(int aTagID)
		{
			// The event is raised even when the ID was not selected.
			VM.SelectedTags = VM.SelectedTags.Where(x => x.ID != aTagID).ToList();
			OnTagSelectionChanged?.Invoke();
		}
	}
}
