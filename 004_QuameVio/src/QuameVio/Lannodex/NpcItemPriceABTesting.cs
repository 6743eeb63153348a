using System;
using System.Collections.Generic;
using System.IO;
using QuameVio.ServerService;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// NPC prices under test, from the CDN file NpcItemPriceTesting.csv (encrypted with Encryption):
	/// a header "NpcId,CONTROL,B,..." and one row of prices per NPC. The player's cohort is the
	/// constant NPC_ITEM_PRICE_GROUP, falling back to the CONTROL column.
	/// </summary>
	public class NpcItemPriceABTesting
	{
		const string kModuleName = "NpcItemPriceABTesting";
		const string CSV_FILENAME = "NpcItemPriceTesting.csv";
		const string kGroupKey = "NPC_ITEM_PRICE_GROUP";

		public static NpcItemPriceABTesting Instance { get; private set; }

		DownloadManager m_downloadManager;
		List<string> m_header;
		Dictionary<string, Dictionary<string, string>> m_prices = new Dictionary<string, Dictionary<string, string>>();

		public static void CreateInstance(DownloadManager downloadManager)
		{
			Instance = new NpcItemPriceABTesting { m_downloadManager = downloadManager };
			Instance.LoadCSVFileFromCDN();
			if (downloadManager.isInitialized)
				Instance.TryDownloadFromCDN();
			else
				downloadManager.InitializedEvent += Instance.TryDownloadFromCDN;
		}

		/// <summary>
		/// Null when the NPC is not under test or has no price for the cohort or for CONTROL.
		/// </summary>
		public int? GetNpcPrice(string npcId)
		{
			Dictionary<string, string> cohorts;
			string group, price;
			int result;
			if (npcId == null || !m_prices.TryGetValue(npcId, out cohorts))
				return null;
			if (!GameConstants.TryGetString(kGroupKey, out group) || !cohorts.TryGetValue(group, out price))
			{
				if (!cohorts.TryGetValue(Constants.CONTROL, out price))
					return null;
			}
			return int.TryParse(price, out result) ? result : (int?)null;
		}

		void TryDownloadFromCDN()
		{
			if (!m_downloadManager.IsDownloadedAndUpToDate(CSV_FILENAME))
			{
				m_downloadManager.DownloadResultEvent += HandleDownloadEvent;
				m_downloadManager.Download(CSV_FILENAME, DownloadPriority.Normal);
			}
		}

		void HandleDownloadEvent(string fileName, bool isSuccessful)
		{
			if (isSuccessful && fileName == CSV_FILENAME)
				LoadCSVFileFromCDN();
		}

		void LoadCSVFileFromCDN()
		{
			if (!m_downloadManager.IsDownloaded(CSV_FILENAME))
				return;
			string message = null;
			try
			{
				message = Encryption.Decrypt(File.ReadAllText(m_downloadManager.GetDownloadedFilePath(CSV_FILENAME)));
			}
			catch (Exception exception)
			{
				LogIt.Error(kModuleName, exception.Message);
			}
			if (!string.IsNullOrEmpty(message))
				fgCSVReader.LoadFromString(message, ReadCSV);
		}

		void ReadCSV(int lineIndex, List<string> line)
		{
			if (lineIndex == 0)
			{
				m_header = new List<string>(line);
				return;
			}
			var cohorts = new Dictionary<string, string>();
			for (int i = 1; i < m_header.Count && i < line.Count; ++i)
			{
				if (!string.IsNullOrEmpty(line[i]) && !string.IsNullOrEmpty(m_header[i]))
					cohorts[m_header[i]] = line[i];
			}
			m_prices[line[0]] = cohorts;
		}
	}
}
