/*
 * Declares the service contract whose one operation, Archive, takes source and destination
 * settings.
 */
using System.ServiceModel;

namespace FileArchiverLib 
{
    [ServiceKnownType(typeof(DestinationStyle))]
    [ServiceContract()]
    public interface IFileArchiver
    {
        [OperationContract()]
        bool Archive(SourceProperties source, DestinationProperties destination);
    }
}
