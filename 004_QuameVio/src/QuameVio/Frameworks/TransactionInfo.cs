/*
 * Serializable record of one purchase attempt: product and transaction ids, receipt, error text
 * and a status. It can be filled through the full constructor or through its settable properties.
 */
using System;
using UnityEngine;

namespace QuameVio.Frameworks {
	[Serializable]
	public class TransactionInfo {

		/// <summary>
		/// Leaves every string null and status at Initiated, because Initiated is the enum's zero
		/// value.
		/// </summary>
		public TransactionInfo() { }

		public TransactionInfo(string productId, string transactionId, string receipt, string error, TransactionStatus status) {
			this.productId = productId;
			this.transactionId = transactionId;
			this.receipt = receipt;
			this.error = error;
			this.status = status;
		}

		public string productId { get; set; }

		public string transactionId { get; set; }

		public string receipt { get; set; }

		public string error { get; set; }

		public TransactionStatus status { get; set; }

		/// <summary>
		/// Puts all five values into one line, in constructor order.
		/// </summary>
		public override string ToString() {
			return string.Format("[TransactionInfo: ProductId={0}, TransactionId={1}, Receipt={2}, error={3}, status={4}", productId, transactionId, receipt, error, status);
		}
	}

}
