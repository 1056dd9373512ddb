/*
 * Result carriers. Services, Authorities, Instructions and Items start as empty lists, so
 * producers can add to them without null checks. Certificates and the other reference fields start
 * null. IssuedTime defaults to DateTime.MinValue and the numeric fields to zero until a producer
 * assigns them.
 */
using System;
using System.Collections.Generic;

using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Commands.Storage.Results;
using QUASADEX.Commands.Task.Instructions;
using QUASADEX.Language.Syntax;
using QUASADEX.Security;

using Cube.Interface.Certificates;

namespace QUASADEX.Interfaces
{
  public class CubeSURJoinResult
  {
    public List<ServiceLocator>           Services      = new List<ServiceLocator> ();
    public List<IPrincipalHandle>          Authorities   = new List<IPrincipalHandle> ();
    public List<InstructionIndication>    Instructions  = new List<InstructionIndication> ();
    public byte[]                          LNA;
    public byte[]                          CertificateData;
    public int                            ServiceLevel;
    public DateTime                       IssuedTime;
    public int                            Disposition;
    public NameValueDictionarySyntax       Parameters;
    public int                            NumberOfConsensusNodes;        
    public List<NodeCertificateData>      Certificates;
    public string                         ServerInstance;
    public string                         ServiceURL;
  }

  public class CubeSURUtilizationResult
  {
    public List<StorageItemInfo>         Items = new List<StorageItemInfo> ();
  }
}
