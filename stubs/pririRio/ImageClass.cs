// Stand-in for the pririRio COM library's Image class (document records), over the shared
// back-office store in stubs/BackOffice.
using System;
using System.Data;
using BackOffice;

namespace pririRio
{
    public class ImageClass : Image
    {
        public ImageTransport GetUpdateStructure()
        {
            return new ImageTransport()
            {
                CallStatus = BackOfficeStore.CallOk,
                rsDocumentItems = BackOfficeStore.Structure("DocumentId:i KeyId:i KeyGUID:s DocumentFileName:s DocumentFilePath:s"),
                rsDocumentKeys = BackOfficeStore.Structure("DocumentId:i KeyId:i KeyGUID:s")
            };
        }

        /// <summary>Keeps each document item row, with who saved it and when.</summary>
        public ImageTransport Save(ref ImageTransport InputImageTransport)
        {
            lock (BackOfficeStore.Sync)
            {
                DataTable documentItems = BackOfficeStore.Table("DocumentItems");
                foreach (DataRow item in BackOfficeStore.Rows(InputImageTransport.rsDocumentItems))
                {
                    DataRow saved = documentItems.NewRow();
                    saved["DocumentId"] = item["DocumentId"];
                    saved["KeyId"] = item["KeyId"];
                    saved["KeyGUID"] = item["KeyGUID"];
                    saved["DocumentFileName"] = item["DocumentFileName"];
                    saved["DocumentFilePath"] = item["DocumentFilePath"];
                    saved["UserId"] = InputImageTransport.UserData.UserId;
                    saved["ClientApplication"] = InputImageTransport.UserData.ClientApplication;
                    saved["DateSaved"] = DateTime.Now;
                    documentItems.Rows.Add(saved);
                }
            }
            return new ImageTransport() { CallStatus = BackOfficeStore.CallOk };
        }
    }
}
