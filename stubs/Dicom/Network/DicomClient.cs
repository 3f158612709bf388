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
        Low,
        Medium,
        High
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

        public DicomFile File { get; private set; }

        public DicomDataset Dataset { get; private set; }

        public DicomPriority Priority { get; private set; }

        public DicomCStoreRequest(DicomFile file, DicomPriority priority = DicomPriority.Medium)
        {
            File = file;
            Dataset = file.Dataset;
            Priority = priority;
        }

        public DicomCStoreRequest(DicomDataset dataset)
        {
            Dataset = dataset;
            Priority = DicomPriority.Medium;
        }
    }

    public class DicomCFindRequest : DicomRequest
    {
        public delegate void ResponseDelegate(DicomCFindRequest request, DicomCFindResponse response);

        public ResponseDelegate OnResponseReceived;

        public DicomDataset Dataset { get; private set; }

        /// <summary>A study-level query; only the study UID is filled by the callers here.</summary>
        public static DicomCFindRequest CreateStudyQuery(string patientId, string patientName, DicomDateRange studyDateTime, string accession, string studyId, string modalitiesInStudy, string studyInstanceUid)
        {
            DicomCFindRequest request = new DicomCFindRequest();
            request.Dataset = new DicomDataset();
            request.Dataset.AddOrUpdate(DicomVR.CS, new DicomTag(0x0008, 0x0052), "STUDY");
            request.Dataset.AddOrUpdate(DicomVR.UI, DicomTag.StudyInstanceUID, studyInstanceUid ?? "");
            return request;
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
