/*
 * Wraps a DocumentType for a DocumentTypeCell, copying its description and type text into
 * properties set through the base class's SetProperty.
 */
using CyveTix.App.Controls;
using TorveDor.Document.Controls.CellViews;
using TorveDor.Document.Models;

namespace TorveDor.Document.Controls.CellModels
{
    public class DocumentTypeCellModel : BaseCellModel<DocumentTypeCell>
    {
        private string description;
        private string documentType;
        private DocumentType item;
        public DocumentTypeCellModel(DocumentType documentType)
        {
            // A null documentType leaves all three properties null instead of throwing. The texts
            // are copied only here, so assigning Item later does not refresh Description or
            // DocumentType.
            Description = documentType?.TypeDescription;
            DocumentType = documentType?.Type.ToString();
            Item = documentType;
        }

        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }

        public string DocumentType
        {
            get => documentType;
            set => SetProperty(ref documentType, value);
        }

        public DocumentType Item
        {
            get => item;
            set => SetProperty(ref item, value);
        }
    }
}
