/*
 * Turns the cashier's non-rechargeable currencies into a UTF-8 JSON-style array of [type, amount]
 * pairs. It returns null when the model or its cashier is null.
 */
using System.Text;
using Brivatec.Sdk;

namespace Pegasus.Model.Support
{
	public class SupportViews
	{
		/// <summary>
		/// Passing false means no byte-order mark is written, so the output begins directly with
		/// '['.
		/// </summary>
		private static System.Text.Encoding s_encoding = new UTF8Encoding(false);

		public SupportViews()
		{
		}

		public static byte[] GetCurrenciesTable(IContentManager contentManager, PrimaryModel model, object filter)
		{
			PegasusModel model2 = (PegasusModel) model;
			if (model2 == null)
			{
				return null;
			}

			if (model2.Cashier == null)
			{
				return null;
			}

			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("[");
			for (var i = 0; i < model2.Cashier.Currencies.Count; i++)
			{
				if (!model2.Cashier.Currencies[i].IsRechargable)
				{
					string type = model2.Cashier.Currencies[i].Type.ToString();
					var amount = (int) model2.Cashier.GetCurrencyAmount(model2.Cashier.Currencies[i].Type, 0);
					// Length is 1 only before the first pair, when just the opening bracket is
					// present, so the first pair gets no leading comma. For example, amounts 5 and
					// 0 give [["A",5],["B",0]]. The amount is truncated to int.
					stringBuilder.Append((stringBuilder.Length == 1 ? "[\"" : ",[\"")).Append(type).Append("\",").Append(amount).Append("]");
				}
			}

			stringBuilder.Append("]");

			return s_encoding.GetBytes(stringBuilder.ToString());
		}

		public static byte[] GetCurrenciesView(IContentManager contentManager, PrimaryModel model)
		{
			return GetCurrenciesTable(contentManager, model, ItemType.Currency);
		}
	} //public class SupportViews
} //namespace Pegasus.Model.Support
