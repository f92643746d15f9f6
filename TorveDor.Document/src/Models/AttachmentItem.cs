using System;
using System.Threading.Tasks;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;
using PropertyChanged;
using Xamarin.Forms;

namespace TorveDor.Document.Models
{
	public class AttachmentItem : INotifyPropertyChanged
	{
		public Guid MessageId {get; set;}
		public Guid AttachmentId {get; set;}
		public string AttachmentFileName {get; set;}
		public string AttachmentExtension {get; set;}
		public AttachmentType AttachmentType {get; set;}
		public bool IsImage {get; set;}
		public bool IsAttachment {get; set;}
		public bool IsLoading {get; set;}
		public bool IsUploading { get; set; }
		public bool IsTakenForUpload { get; set; }
		public ImageSource Image {get; set;}
		public System.IO.Stream DeleteIconSource {get; set;}
		public System.IO.Stream AttachmentIconSource {get; set;}
		public Color AttachmentIconColor {get; set;}
		public ICommand DeleteImageCommand {get; set;}
		public string AttachmentURL{get; set;}
		public Task<List<Guid>> FastUploadTask{get; set;}
		public Task<Attachment> UploadTask{get; set;}
		public Task<byte[]> LoadPreviewTask{get; set;}

		public AttachmentItem()
		{

		}

		public event PropertyChangedEventHandler PropertyChanged;
		[GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
		[DebuggerNonUserCode]
		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, eventArgs);
			}
		}
	}
}
