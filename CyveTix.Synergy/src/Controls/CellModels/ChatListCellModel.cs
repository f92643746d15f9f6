using System.ComponentModel;
using System.Globalization;
using System.Linq;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.App.Models.Chat;
using CyveTix.Synergy.Controls.CellViews;
using Xamarin.Forms;

namespace CyveTix.Synergy.Controls.CellModels
{
    /// <summary>
    /// A chat room in the chat lists: its title, or the other member's name for a chat between
    /// two people, with that member's picture and the time of the last message.
    /// </summary>
    public class ChatListCellModel : BaseCellModel<ChatListCell>
    {
        private readonly int _otherMemberId;
        private ImageSource _image;
        private bool _isUnread;

        public ChatListCellModel(ChatRoom chatRoom, int myResourceId)
        {
            ChatRoom = chatRoom;
            var others = chatRoom.Members.Where(member => member.ResId != myResourceId).ToList();
            Title = !string.IsNullOrWhiteSpace(chatRoom.Title) || others.Count == 0 ? chatRoom.Title : string.Join(", ", others.Select(member => member.Name));
            Description = chatRoom.LastPostedChat?.ToString("g", CultureInfo.CurrentCulture) ?? chatRoom.Description;
            _otherMemberId = others.Count == 1 ? others[0].ResId : 0;
            _image = ImageLoader.DefaultEmployeeImage();
        }

        public ChatRoom ChatRoom { get; }

        public string Title { get; }

        public string Description { get; }

        /// <summary>
        /// Set when a message for the room arrives by push, cleared when the room is read.
        /// </summary>
        public bool IsUnread
        {
            get => _isUnread;
            set
            {
                _isUnread = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsUnread)));
            }
        }

        public ImageSource Image
        {
            get => _image;
            private set
            {
                _image = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Image)));
            }
        }

        public override async void OnCellAppearing()
        {
            base.OnCellAppearing();
            if (_otherMemberId != 0)
            {
                Image = await ImageLoader.LoadEmployeeImageAsync(_otherMemberId) ?? Image;
            }
        }
    }
}
