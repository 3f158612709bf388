// Stand-in for the DICOM toolkit's network client (namespace Dicom.Network), written from 001's
// SendDCM. The DICOM upper layer (association, C-STORE/C-FIND exchange) is not spoken here: Send opens
// a TCP connection to the peer within the timeout (a peer that is not there gives the SocketException
// SendDCM handles), then closes it. No request is transferred and no response arrives, so the
// OnResponseReceived handlers are never called.
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace Dicom.Network
{
    public enum DicomPriority
    {
        Medium
    }

    public abstract class DicomRequest
    {
    }

    public class DicomResponse
    {
        public DicomDataset Dataset { get; protected set; }
    }

    public class DicomCStoreResponse : DicomResponse
    {
    }

    public class DicomCFindResponse : DicomResponse
    {
    }

    public class DicomCStoreRequest : DicomRequest
    {
        public delegate void ResponseDelegate(DicomCStoreRequest request, DicomCStoreResponse response);

        public ResponseDelegate OnResponseReceived;

        public DicomCStoreRequest(DicomFile file, DicomPriority priority = DicomPriority.Medium)
        {
        }

        public DicomCStoreRequest(DicomDataset dataset)
        {
        }
    }

    public class DicomCFindRequest : DicomRequest
    {
        public delegate void ResponseDelegate(DicomCFindRequest request, DicomCFindResponse response);

        public ResponseDelegate OnResponseReceived;

        /// <summary>A study-level query; nothing is sent (see above), so the keys are not kept.</summary>
        public static DicomCFindRequest CreateStudyQuery(string patientId, string patientName, DicomDateRange studyDateTime, string accession, string studyId, string modalitiesInStudy, string studyInstanceUid)
        {
            return new DicomCFindRequest();
        }
    }

    public class DicomDateRange
    {
    }

    public class DicomClient
    {
        private readonly List<DicomRequest> requests = new List<DicomRequest>();

        public void AddRequest(DicomRequest request)
        {
            requests.Add(request);
        }

        public void Send(string host, int port, bool useTls, string callingAe, string calledAe, int millisecondsTimeout)
        {
            using (TcpClient client = new TcpClient())
            {
                IAsyncResult connect = client.BeginConnect(host, port, null, null);
                if (!connect.AsyncWaitHandle.WaitOne(millisecondsTimeout))
                    throw new SocketException((int)SocketError.TimedOut);
                client.EndConnect(connect);
            }
            requests.Clear();
        }
    }
}
