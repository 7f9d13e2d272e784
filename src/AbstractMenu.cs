/*
 * Keeps a static registry of menus keyed by MenuListID and switches between them. Menus enter the
 * registry only through RegisterMenu and leave it when destroyed. ShowMenu looks up the target,
 * hides every other registered menu if asked, then shows the target. Show and Hide keep isShow in
 * step with the GameObject's active state.
 */
using UnityEngine;
using System.Collections.Generic;

public class AbstractMenu : MonoBehaviour {

	[SerializeField]
	private MenuListID menuID;

	/// <summary>
	/// Static, so all menus share one entry per ID; the only removal is through UnRegisterMenu.
	/// </summary>
	private static Dictionary<MenuListID, AbstractMenu> menuByIDs = new Dictionary<MenuListID, AbstractMenu>();

	public Canvas canvas { get; private set; }
	public MenuListID MenuID { get{ return menuID; } }
	public bool isShow { get; protected set; }

	public enum MenuListID
	{
		MAIN = 0, LOBBY = 1, GAME = 2, PAUSE = 3, END = 4, NONE = 5
	}

	public static void RegisterMenu(AbstractMenu menu)
	{
		// NONE menus are never stored, so GetMenu(NONE) returns null.
		if(menu.menuID == MenuListID.NONE)
			return;

		// The first registration wins; a later menu with the same ID is only logged and not
		// stored.
		if(!menuByIDs.ContainsKey(menu.menuID))
		{
			menuByIDs.Add(menu.menuID, menu);
		}
		else
		{
			Debug.LogWarning("AbstractMenu: Try to register menu, but type of it[" + menu.menuID + "] already registered");
		}
	}

	public static void UnRegisterMenu(AbstractMenu menu)
	{
		AbstractMenu menuFront = null;

		if(menuByIDs.TryGetValue(menu.menuID, out menuFront))
		{
			// Removes the entry only when it holds this same instance, so destroying a rejected
			// duplicate leaves the registered menu in place.
			if( menuFront == menu )
			{
				menuByIDs.Remove(menu.menuID);
			}
		}
	}

	void Awake()
	{
		canvas = GetComponent<Canvas>();
		// Runs after canvas is assigned, so overrides can use it.
		OnAwake();
	}

	void OnDestroy()
	{
		UnRegisterMenu(this);
	}

	public static void HideAll()
	{
		foreach (KeyValuePair<MenuListID, AbstractMenu> entry in menuByIDs)
		{
			entry.Value.Hide();
		}
	}

	public static void ShowMenu(MenuListID menuID, bool hideOthers = true)
	{
		AbstractMenu menuFront = null;

		// An unknown ID does nothing at all; other menus are not hidden either.
		if(menuByIDs.TryGetValue(menuID, out menuFront))
		{
			if(hideOthers)
			{
				foreach (KeyValuePair<MenuListID, AbstractMenu> entry in menuByIDs)
				{
					if(entry.Value != menuFront)
					{
						entry.Value.Hide();
					}
				}
			}

			menuFront.Show();
		}
	}

	public static AbstractMenu GetMenu(MenuListID menuID)
	{
		AbstractMenu menuFront = null;

		if(menuByIDs.TryGetValue(menuID, out menuFront))
		{
			return menuFront;
		}

		return null;
	}

	public static MainMenu GetMainMenu()
	{
		AbstractMenu menuFront = GetMenu(MenuListID.MAIN);

		// Returns null when no MAIN menu is registered; the cast throws if the registered MAIN
		// menu is not a MainMenu.
		return (MainMenu)menuFront;
	}

	public virtual void OnAwake()
	{
		
	}

	public virtual void Show()
	{
		isShow = true;
		gameObject.SetActive(true);
	}

	public virtual void Hide()
	{
		isShow = false;
		gameObject.SetActive(false);
	}
}
