/*
 * Holds the display values for one entry of a document list as a cell model bound to a SalaryCell
 * view. The constructor copies an item's id, subject and attachment count, turns its creation date
 * into a string, and uses the caller's index as the shown number. Every setter stores the value
 * and calls OnPropertyChanged only when the value differs from the current one.
 */
using System;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Document.Models;
using Calvetro.SelfService.Cells.CellViews;

namespace Calvetro.SelfService.Cells.CellModels
{
    public class SalaryCellModel : BaseCellModel<SalaryCell>
    {
        private string _subject;
        public string Subject
        {
            get => _subject;
            set
            {
                // Ordinal comparison counts two nulls as equal, so setting null again stays
                // silent, while an empty string differs from null and does notify.
                if (string.Equals(_subject, value, StringComparison.Ordinal))
                {
                    return;
                }

                _subject = value;
                OnPropertyChanged();
            }
        }

        private Guid _id;
        public Guid Id
        {
            get => _id;
            set
            {
                // Guid compares by value, so assigning an equal id sends no notification.
                if (_id == value)
                {
                    return;
                }

                _id = value;
                OnPropertyChanged();
            }
        }

        private string _date;
        public string Date
        {
            get => _date;
            set
            {
                if (string.Equals(_date, value, StringComparison.Ordinal))
                {
                    return;
                }

                _date = value;
                OnPropertyChanged();
            }
        }

        private string _number;
        public string Number
        {
            get => _number;
            set
            {
                if (string.Equals(_number, value, StringComparison.Ordinal))
                {
                    return;
                }

                _number = value;
                OnPropertyChanged();
            }
        }

        private int _attachmentCount;
        public int AttachmentCount
        {
            get => _attachmentCount;
            set
            {
                // The count is taken from the item without a range check, so zero or negative
                // values pass through.
                if (_attachmentCount == value)
                {
                    return;
                }

                _attachmentCount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The index is only formatted into Number and is not checked, so any integer, including
        /// zero or negative, is accepted.
        /// </summary>
        public SalaryCellModel(DocumentListItem item, int index) : base()
        {
            Id = item.Id;
            Subject = item.Subject;
            Date = DateHelper.DateOnlyFromDate(item.CreatedDate);
            // An index of 3 becomes the string "3".
            Number = $"{index}";
            AttachmentCount = item.AttachmentCount;
        }
    }
}
