/// <summary>
/// Base class for menus that slide inside a MainMenu. Assigning mainMenu also registers the menu
/// through AddSlideMenu. allowToSlide and OnScreenPosChange can be overridden by subclasses.
/// </summary>
public class SlideMainMenu : AbstractMenu
{
    private MainMenu _mainMenu;
    public int menuId;
    public bool isWorldSpaceMenu = true;
    public MainMenu mainMenu
    {
        get
        {
            return _mainMenu;
        }
        set
        {
            SetMainMenu(value);
        }
    }
    public virtual bool allowToSlide
    {
        get
        {
            return true;
        }
    }

    void SetMainMenu(MainMenu mm)
    {
        _mainMenu = mm;
        mm.AddSlideMenu(this);
    }

    public virtual void OnScreenPosChange()
    {

    }
}
