/*
 * Holds one document row for SalaryCell, filled once by the constructor from a DocumentListItem
 * and its list position. Each setter stores and notifies only when the value differs.
 */
using System;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Document.Models;
using Calvetro.Synergy.Cells.CellViews;
using PropertyChanged;

namespace Calvetro.Synergy.Cells.CellModels
{
    public class SalaryCellModel : BaseCellModel<SalaryCell>
    {
        private string subject;
        private Guid id;
        private string date;
        private string number;
        private int attachmentCount;

        public string Subject
        {
            get { return subject; }
            set
            {
                if (subject == value) return;
                subject = value;
                OnPropertyChanged(nameof(Subject));
            }
        }
        public Guid Id
        {
            get { return id; }
            set
            {
                if (id == value) return;
                id = value;
                OnPropertyChanged(nameof(Id));
            }
        }
        public string Date
        {
            get { return date; }
            set
            {
                if (date == value) return;
                date = value;
                OnPropertyChanged(nameof(Date));
            }
        }
        public string Number
        {
            get { return number; }
            set
            {
                if (number == value) return;
                number = value;
                OnPropertyChanged(nameof(Number));
            }
        }

        /// <summary>
        /// An int comparison, so setting the same count again raises no notification.
        /// </summary>
        public int AttachmentCount
        {
            get { return attachmentCount; }
            set
            {
                if (attachmentCount == value) return;
                attachmentCount = value;
                OnPropertyChanged(nameof(AttachmentCount));
            }
        }

        /// <summary>
        /// Id, Subject and AttachmentCount are copied as they are, Date is CreatedDate reduced to a
        /// date by DateHelper, and Number is the given index as text, so index 4 shows "4"; the
        /// index comes from the caller, not from the item.
        /// </summary>
        public SalaryCellModel(DocumentListItem item, int index)
        {
            Id = item.Id;
            Subject = item.Subject;
            Date = DateHelper.DateOnlyFromDate(item.CreatedDate);
            Number = $"{index}";
            AttachmentCount = item.AttachmentCount;
        }
    }
}
