/*
 * Holds in-app purchase catalog data as lists of serializable rows: SKUs, bundle packs, coin packs
 * and coin-to-smurfberry conversions. Each list goes to or from its own file of encrypted JSON.
 * SaveToJson wraps the list in JsonDataPadder, serializes it with JsonUtility, encrypts the text
 * and writes it, and LoadFromJson reverses those steps. GetSkuList flattens the loaded SKU rows
 * into a plain string array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuameVio;
using UnityEngine;

/// <summary>
/// store item local database, consisting of list of iap items + their corresponding skus
/// </summary>
public class StoreItemDatabase : ScriptableObject
{
    /// <summary>
    /// JsonUtility cannot serialize a bare list at the top level, so the list is wrapped as the
    /// data field of an object.
    /// </summary>
    public class JsonDataPadder<T>
    {
        public List<T> data;

        public JsonDataPadder(List<T> data)
        {
            this.data = data;
        }
    }

    [Serializable]
    public class NewIAPSKUsData
    {
        public string sku;
    }

    [Serializable]
    public class IAPBundlePacksData
    {
        public string cohort;
        public string sku;
        public string id;
        public string bundleNameKey;
        public string saleBanner;
        public int coinValue;
        public int smurfberryValue;
        public string mivilinId;
        public string decorationId;
        public string heartReward;
        public int heartRewardQuantity;
        public string boosterReward1;
        public int boosterReward1Quantity;
        public string boosterReward2;
        public int boosterReward2Quantity;
        public string boosterReward3;
        public int boosterReward3Quantity;
        public string boosterReward4;
        public int boosterReward4Quantity;
        public string boosterReward5;
        public int boosterReward5Quantity;
    }

    [Serializable]
    public class IAPCoinPacksData
    {
        public string cohort;
        public string sku;
        public string id;
        public int coinValue;
    }

    [Serializable]
    public class CoinToSmurfberryConverterData
    {
        public string cohort;
        public string id;
        public int coinValue;
        public int smurfberryValue;
    }

    public List<NewIAPSKUsData> SkuList;
    public List<IAPBundlePacksData> BundlePacksDataList;
    public List<IAPCoinPacksData> CoinPacksDataList;
    public List<CoinToSmurfberryConverterData> CoinConversionDataList;
    private List<StoreItemData> m_storeItemDataList;

    private void SaveToJson<T>(string filename, List<T> dataList)
    {
        // For one SKU row "a", this gives {"data":[{"sku":"a"}]} before encryption.
        string json = JsonUtility.ToJson(new JsonDataPadder<T>(dataList));
        json = Encryption.Encrypt(json);
        File.WriteAllText(filename, json);
    }

    private List<T> LoadFromJson<T>(string filename)
    {
        // Reads the whole file at once. ReadAllText throws on a missing file, and that exception
        // reaches the caller. Decrypt has to reverse the Encrypt used in SaveToJson, or the JSON
        // will not parse.
        string storeitemdata = File.ReadAllText(filename);
        storeitemdata = Encryption.Decrypt(storeitemdata);
        JsonUtility.FromJson<JsonDataPadder<T>>(storeitemdata);
        return JsonUtility.FromJson<JsonDataPadder<T>>(storeitemdata).data;
    }

    public void LoadIAPSKUsFromJson(string filename)
    {
        // Replaces the whole list rather than merging with the rows already held.
        SkuList = LoadFromJson<NewIAPSKUsData>(filename);
    }

    public void LoadIAPBundlePacksFromJson(string filename)
    {
        BundlePacksDataList = LoadFromJson<IAPBundlePacksData>(filename);
    }

    public void LoadIAPCoinPacksFromJson(string filename)
    {
        CoinPacksDataList = LoadFromJson<IAPCoinPacksData>(filename);
    }

    public void LoadCoinToSmurfberryConverterFromJson(string filename)
    {
        CoinConversionDataList = LoadFromJson<CoinToSmurfberryConverterData>(filename);
    }

    /// <summary>
    /// Each file holds exactly one list type, so it must be loaded back with the matching Load
    /// method.
    /// </summary>
    public void SaveIAPSKUsToJson(string filename)
    {
        SaveToJson(filename, SkuList);
    }

    public void SaveIAPBundlePacksToJson(string filename)
    {
        SaveToJson(filename, BundlePacksDataList);
    }

    public void SaveIAPCoinPacksToJson(string filename)
    {
        SaveToJson(filename, CoinPacksDataList);
    }

    public void SaveCoinToSmurfberryConverterToJson(string filename)
    {
        SaveToJson(filename, CoinConversionDataList);
    }

    /// <summary>
    /// Keeps the order of SkuList. It needs SkuList to be loaded, and an empty list gives an empty
    /// array.
    /// </summary>
    public string[] GetSkuList()
    {
        string[] skuArray = new string[SkuList.Count];
        for (int i = 0; i < skuArray.Length; ++i)
        {
            skuArray[i] = SkuList[i].sku;
        }
        return skuArray;
    }
}
