/*
 * Data shapes for the ZenviNix Web API: query options, paged query answers, the records those
 * queries return, and the document properties sent with an upload. In the client, ODataParams
 * supply the $filter, $orderby and $top options, and each JSON query answer is read into a
 * QueryResult of one record type. DocumentPropertiesXml is written with DataContractSerializer as
 * the properties part of a multipart upload, whose answer holds only the new id.
 */
using System;
using System.Collections.Generic;

namespace PriraTor.Connectors.ZenviNix.WebApi
{
	public class QueryResult<T>
	{
		/// <summary>
		/// Count and Data are filled from the JSON answer by member name; a member the answer lacks
		/// keeps its default, so Data is then null.
		/// </summary>
		public int Count { get; set; }

		public List<T> Data { get; set; }
	}

	public class ODataParams
	{
		/// <summary>
		/// Null or empty options are left out of the query string, and Top becomes text only when
		/// it has a value.
		/// </summary>
		public string Filter { get; set; }

		public string OrderBy { get; set; }

		public int? Top { get; set; }
	}

	public class QueryBuildingsParams : ODataParams
	{
	}

	public class AddDocumentFileParams
	{
		/// <summary>
		/// Sent as the validateOnly query value, written as lowercase true or false.
		/// </summary>
		public bool ValidateOnly { get; set; }
	}

	public class Division
	{
		public int Id { get; set; }

		public string Name { get; set; }
	}

	public class BuildingSummary
	{
		public int Id { get; set; }

		public int DivisionId { get; set; }

		public string Number { get; set; }

		public string Name { get; set; }
	}

	public class Creditor
	{
		public int Id { get; set; }

		public string AccountCode { get; set; }

		public string Name { get; set; }

		public string AustralianBusinessNumber { get; set; }
	}

	public class DocumentCategory
	{
		public int DivisionId { get; set; }

		public string Category { get; set; }
	}

	public class InvoiceItem
	{
		public string AccountCode { get; set; }

		public string Description { get; set; }

		public decimal? Amount { get; set; }
	}

	// Sent as XML (DataContractSerializer) in the "properties" part of a document upload.
	public class DocumentPropertiesXml
	{
		public string Title { get; set; }

		public string Description { get; set; }

		public string Notes { get; set; }

		public int? DivisionId { get; set; }

		public string BuildingNumber { get; set; }

		public string CreditorAccountCode { get; set; }

		public DateTime? EmailDateTime { get; set; }

		public string EmailRecipient { get; set; }

		public string EmailRecipientBCC { get; set; }

		public string EmailRecipientCC { get; set; }

		public string EmailSender { get; set; }

		public string EmailSubject { get; set; }

		public decimal? InvoiceTotalAmount { get; set; }

		public DateTime? InvoiceDate { get; set; }

		public string InvoiceNumber { get; set; }

		public string LotAccountCode { get; set; }

		public List<string> Categories { get; set; }

		public List<string> Keywords { get; set; }

		public bool? IsManagerDocument { get; set; }

		public string ProfileName { get; set; }

		public string ExternalReference { get; set; }

		public Dictionary<string, string> CustomProperties { get; set; }

		public List<InvoiceItem> InvoiceItems { get; set; }
	}
}
