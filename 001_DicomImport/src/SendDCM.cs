/*
 * Queues DICOM C-STORE and study-level C-FIND requests on one DicomClient and sends them to a
 * remote node. PushCStore or QueryCFind must be called before Send, which transmits whatever is
 * queued. Each response handler overwrites the shared dsResponse, so only the last response
 * received is kept.
 */
using System;
using Dicom;
using Dicom.Network;
using System.Net.Sockets;
using System.Windows.Forms;

namespace DicomImport
{
    class SendDCM
    {
        public DicomClient dcmClient { get; set; }
        public string ipAddress { get; set; }
        public int port { get; set; }
        public string remoteAE { get; set; }
        public string localAE { get; set; }
        public DicomDataset dsResponse { get; set; }
        public DicomCStoreResponse dsCStoreResponse { get; set; }
        public string fileProcessed { get; set; }
        public SendDCM()
        {
            dcmClient = new DicomClient();
        }
        
        public bool Send()
        {
            try
            {
                // Sends all queued requests to ipAddress:port, with localAE as the calling title
                // and remoteAE as the called title; the false argument turns TLS off.
                dcmClient.Send(ipAddress, port, false, localAE, remoteAE, 5000);
            }
            catch (SocketException serr)
            {
                // A connection reset (Winsock 10054) counts as success with no message; any other
                // socket error is shown to the user and returns false.
                if (serr.ErrorCode== 10054)
                {
                    if (serr.SocketErrorCode == SocketError.ConnectionReset)
                    {
                        return true;
                    }
                }
               MessageBox.Show(serr.Message);
               return false;
            }
            return true;
        }
        public void PushCStore(DicomFile df)
        {
            var request = new DicomCStoreRequest(df, DicomPriority.Medium);

            request.OnResponseReceived += (DicomCStoreRequest req, DicomCStoreResponse rsp) =>
            {
                 dsCStoreResponse = rsp;
                 // Stores a copy of the response dataset, or null when the response carries none.
                 dsResponse = rsp.Dataset?.Clone();               
            };
            dcmClient.AddRequest(request);
        }

       
        public void PushCStore(DicomDataset ds)
        {
            var request = new DicomCStoreRequest(ds);

            request.OnResponseReceived += (DicomCStoreRequest req, DicomCStoreResponse rsp) =>
            {
                dsCStoreResponse = rsp;
                // Unlike the DicomFile overload, this stores the response dataset itself, not a
                // clone.
                dsResponse = rsp.Dataset;
            };
            dcmClient.AddRequest(request);
        }
        public bool QueryCFind(DicomDataset ds)
        {
            var StudyInstanceUID = ds.Get<DicomElement>(DicomTag.StudyInstanceUID,0);

            if (StudyInstanceUID is null)
                return false;

            // Trailing null padding is removed before the UID is used as the only match key.
            string sUID = StudyInstanceUID.Get<string>().TrimEnd('\0');
            
            DicomCFindRequest cfindrequest = DicomCFindRequest.CreateStudyQuery(null,null,null,null,null,null,sUID);

            cfindrequest.OnResponseReceived += (DicomCFindRequest req, DicomCFindResponse rsp) =>
            {
                // Every pending response overwrites this field, so after the query it holds the
                // last response's dataset.
                dsResponse = rsp.Dataset;
            };

            dcmClient.AddRequest(cfindrequest);
            return true;
        }
    }
}
