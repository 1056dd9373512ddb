/*
 * Row type for a dataset marked with DataSetDescriptor. Each public field is a column through
 * ColumnDescriptor, whose named arguments mark filterable columns and supply datatype, cell width
 * and link hints.
 */
using System;
using Common;

namespace DORLERIA.Security.Data
{
	[DataSetDescriptor]
	public class SecurityStatusResult
	{
		[ColumnDescriptor] public string CommonName;

		[ColumnDescriptor(Filterable : true,Datatype : "header",Uri : "contact-view")] public string UserName;

		[ColumnDescriptor] public object Disposition;

        [ColumnDescriptor(Filterable : true, CellWidth : "2cm", Datatype : "property")] public bool HasPrivateKey;

        [ColumnDescriptor(Filterable : true, Datatype : "property", Uri : "uri")] public string KeyID;

        [ColumnDescriptor] public string WorkspaceURI;

        [ColumnDescriptor] public string FileName;

		[ColumnDescriptor(Filterable : true,Uri : "repository-uri")] public string RepositoryURI;

		[ColumnDescriptor] public string CertHashString;
}}
