// Stand-in for the billing plug-in (Unibiller, PurchasableItem, PurchaseType, UnibillState and
// namespace Unibill). The store's side is the catalog data file UnibillCatalog.json (ids, kinds,
// localized prices) beside the program. Nothing is ever paid: a purchase's dialog ends cancelled
// by the user after DialogSeconds, and a restore finds nothing. Only a test's own call
// (TestCompletePurchase, TestRefund, TestFailPending) completes, refunds or fails a purchase.
// Without the catalog file the store can't be reached and Initialise never answers; an
// unreadable catalog answers CRITICAL_ERROR.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Unibill
{
	public enum PurchaseFailureReason
	{
		UserCancelled,
		PreviousPurchasePending,
		ProductNotAvailable,
		BillerNotReady
	}

	public class PurchaseEvent
	{
		public PurchaseEvent(PurchasableItem item, string receipt)
		{
			PurchasedItem = item;
			Receipt = receipt;
		}

		public PurchasableItem PurchasedItem { get; private set; }
		public string Receipt { get; private set; }
	}

	public class PurchaseFailedEvent
	{
		public PurchaseFailedEvent(PurchasableItem item, PurchaseFailureReason reason, string message)
		{
			PurchasedItem = item;
			Reason = reason;
			Message = message;
		}

		public PurchasableItem PurchasedItem { get; private set; }
		public PurchaseFailureReason Reason { get; private set; }
		public string Message { get; private set; }
	}
}

public enum UnibillState
{
	SUCCESS,
	SUCCESS_WITH_ERRORS,
	CRITICAL_ERROR
}

public enum PurchaseType
{
	Consumable,
	NonConsumable,
	Subscription
}

public class PurchasableItem
{
	public PurchasableItem(string id, PurchaseType purchaseType, string localizedPriceString)
	{
		Id = id;
		PurchaseType = purchaseType;
		this.localizedPriceString = localizedPriceString;
	}

	public string Id { get; private set; }
	public PurchaseType PurchaseType { get; private set; }
	public string localizedPriceString { get; private set; }
}

public static class Unibiller
{
	public const string CatalogFileName = "UnibillCatalog.json";

	/// <summary>The store's catalog (set by the host); null: UnibillCatalog.json beside the
	/// program.</summary>
	public static string CatalogPath;

	/// <summary>How long the purchase dialog stays open (game seconds) before it is cancelled.</summary>
	public static float DialogSeconds = 1f;

	public static event Action<UnibillState> onBillerReady;
	public static event Action<Unibill.PurchaseEvent> onPurchaseCompleteEvent;
	public static event Action<Unibill.PurchaseFailedEvent> onPurchaseFailed;
	public static event Action<PurchasableItem> onPurchaseRefunded;
	public static event Action<bool> onTransactionsRestored;

	static readonly List<PurchasableItem> items = new List<PurchasableItem>();
	static readonly List<Unibill.PurchaseEvent> transactions = new List<Unibill.PurchaseEvent>();
	static bool ready;
	static StoreDialog dialog;

	/// <summary>The completed purchases the store still holds (until clearTransactions).</summary>
	public static int TransactionCount
	{
		get { return transactions.Count; }
	}

	/// <summary>The item whose purchase dialog is open, or null.</summary>
	public static PurchasableItem PendingPurchase
	{
		get { return dialog != null ? dialog.item : null; }
	}

	public static PurchasableItem[] AllConsumablePurchasableItems
	{
		get { return items.FindAll(i => i.PurchaseType == PurchaseType.Consumable).ToArray(); }
	}

	public static PurchasableItem GetPurchasableItemById(string id)
	{
		return items.Find(i => i.Id == id);
	}

	/// <summary>Reads the catalog and answers onBillerReady: SUCCESS, or CRITICAL_ERROR with an
	/// unreadable catalog; without a catalog file (no store reached) it doesn't answer.</summary>
	public static void Initialise()
	{
		items.Clear();
		ready = false;
		string path = CatalogPath ?? Path.Combine(AppContext.BaseDirectory, CatalogFileName);
		if (!File.Exists(path))
		{
			Debug.Log("Unibill: no store reached (no catalog at " + path + ")");
			return;
		}
		try
		{
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
			{
				foreach (JsonElement item in doc.RootElement.GetProperty("items").EnumerateArray())
				{
					items.Add(new PurchasableItem(
						item.GetProperty("id").GetString(),
						(PurchaseType)Enum.Parse(typeof(PurchaseType), item.GetProperty("type").GetString()),
						item.GetProperty("price").GetString()));
				}
			}
			ready = true;
		}
		catch (Exception e)
		{
			items.Clear();
			Debug.LogError("Unibill: unreadable catalog at " + path + ": " + e.Message);
		}
		Raise(onBillerReady, ready ? UnibillState.SUCCESS : UnibillState.CRITICAL_ERROR);
	}

	/// <summary>Opens the purchase dialog; the user cancels it after DialogSeconds.</summary>
	public static void initiatePurchase(string purchasableId)
	{
		PurchasableItem item = GetPurchasableItemById(purchasableId);
		if (!ready)
		{
			Fail(item, Unibill.PurchaseFailureReason.BillerNotReady, "The store is not ready");
		}
		else if (item == null)
		{
			Fail(null, Unibill.PurchaseFailureReason.ProductNotAvailable, "No product " + purchasableId);
		}
		else if (PendingPurchase != null)
		{
			// The store shows one dialog at a time; a second request is dropped.
			Fail(item, Unibill.PurchaseFailureReason.UserCancelled, "A purchase dialog is already open");
		}
		else
		{
			dialog = StoreDialog.Open(item);
		}
	}

	/// <summary>Hands back the kept non-consumable purchases (there are none to find: nothing was
	/// paid), then answers onTransactionsRestored(true).</summary>
	public static void restoreTransactions()
	{
		foreach (Unibill.PurchaseEvent e in transactions.ToArray())
		{
			if (e.PurchasedItem.PurchaseType != PurchaseType.Consumable)
			{
				Raise(onPurchaseCompleteEvent, e);
			}
		}
		Raise(onTransactionsRestored, true);
	}

	public static void clearTransactions()
	{
		transactions.Clear();
	}

	/// <summary>Test only: the store completes a purchase of the item with this receipt (the open
	/// dialog, if it is for this item, closes paid).</summary>
	public static void TestCompletePurchase(string purchasableId, string receiptJson)
	{
		PurchasableItem item = ItemOrThrow(purchasableId);
		if (PendingPurchase == item) CloseDialog();
		Unibill.PurchaseEvent e = new Unibill.PurchaseEvent(item, receiptJson);
		transactions.Add(e);
		Raise(onPurchaseCompleteEvent, e);
	}

	/// <summary>Test only: the store refunds a purchase of the item.</summary>
	public static void TestRefund(string purchasableId)
	{
		PurchasableItem item = ItemOrThrow(purchasableId);
		Raise(onPurchaseRefunded, item);
	}

	/// <summary>Test only: the open purchase dialog fails because an earlier purchase is still
	/// pending.</summary>
	public static void TestFailPending()
	{
		PurchasableItem item = PendingPurchase;
		CloseDialog();
		Fail(item, Unibill.PurchaseFailureReason.PreviousPurchasePending, "A previous purchase is pending");
	}

	static PurchasableItem ItemOrThrow(string purchasableId)
	{
		PurchasableItem item = GetPurchasableItemById(purchasableId);
		if (item == null) throw new ArgumentException("No product " + purchasableId + " (Initialise first)");
		return item;
	}

	static void Fail(PurchasableItem item, Unibill.PurchaseFailureReason reason, string message)
	{
		Raise(onPurchaseFailed, new Unibill.PurchaseFailedEvent(item, reason, message));
	}

	static void CloseDialog()
	{
		if (dialog != null) UnityEngine.Object.Destroy(dialog.gameObject);
		dialog = null;
	}

	/// <summary>Calls each handler, leaving out (and dropping) those of scripts that were destroyed
	/// since they subscribed (an earlier run's scene).</summary>
	static void Raise<T>(Action<T> handlers, T arg)
	{
		if (handlers == null) return;
		foreach (Action<T> handler in handlers.GetInvocationList())
		{
			UnityEngine.Object owner = handler.Target as UnityEngine.Object;
			if (!(owner is null) && owner == null)
			{
				Unsubscribe(handler);
				continue;
			}
			handler(arg);
		}
	}

	static void Unsubscribe(Delegate handler)
	{
		if (handler is Action<UnibillState> a) onBillerReady -= a;
		if (handler is Action<Unibill.PurchaseEvent> b) onPurchaseCompleteEvent -= b;
		if (handler is Action<Unibill.PurchaseFailedEvent> c) onPurchaseFailed -= c;
		if (handler is Action<PurchasableItem> d) onPurchaseRefunded -= d;
		if (handler is Action<bool> e) onTransactionsRestored -= e;
	}

	/// <summary>The open purchase dialog: a hidden object whose frames time it; the user cancels
	/// it when the time is up.</summary>
	class StoreDialog : MonoBehaviour
	{
		internal PurchasableItem item;
		float timeLeft;

		internal static StoreDialog Open(PurchasableItem item)
		{
			StoreDialog d = new GameObject("[Store dialog]").AddComponent<StoreDialog>();
			DontDestroyOnLoad(d.gameObject);
			d.item = item;
			d.timeLeft = DialogSeconds;
			return d;
		}

		void Update()
		{
			timeLeft -= Time.deltaTime;
			if (timeLeft <= 0f && dialog == this)
			{
				CloseDialog();
				Fail(item, Unibill.PurchaseFailureReason.UserCancelled, "The user cancelled the purchase");
			}
		}
	}
}
