/*
 * Holds the shared state that presentation screens use to signal each other: the current card,
 * drawing shapes, text box, video and screen flags. Most setters store the value and raise
 * PropertyChanged with a command name such as ChangeCard or DrawCircle instead of the property
 * name. A listener therefore switches on that name and reads the matching property. Some
 * properties store silently, and the two structs bundle values passed through: a new card with its
 * position, and a width and height pair.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using PrivaZo.UserControls;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace PrivaZo
{
  #region MISC_STRUCTS

  /// <summary>
  /// Pairs a new PresentationCard with the index it goes to and travels through
  /// NewPresentationCard. Being a struct, it is copied on each read, so changing the card or the
  /// index means assigning a whole new value.
  /// </summary>
  public struct newPCard
  {
    private UserControls.PresentationCard _newPC;
    private int _newIndex;

    public UserControls.PresentationCard newPC
    {
      get
      {
        return _newPC;
      }

      set
      {
        _newPC = value;
      }
    }

    public int newIndex
    {
      get
      {
        return _newIndex;
      }

      set
      {
        _newIndex = value;
      }
    }

    public newPCard(UserControls.PresentationCard _npc, int _ni)
    {
      _newPC = _npc;
      _newIndex = _ni;
    }
  }


  /// <summary>
  /// Width and height of the main image on one screen, kept per screen by miMainScreen and
  /// miSecondScreen.
  /// </summary>
  public struct MainImageSizes
  {
    private double _widht;
    private double _height;

    public MainImageSizes(double w, double h)
    {
      _widht = w;
      _height = h;
    }

    public double Width
    {
      get
      {
        return _widht;
      }

      set
      {
        _widht = value;
      }
    }

    public double Height
    {
      get
      {
        return _height;
      }

      set
      {
        _height = value;
      }
    }

  }
  #endregion

  public class DC_Canvas : INotifyPropertyChanged
  {
    #region DATA_COMM_VARS

    protected string _DCTimer;
    protected string _browserURL;
    protected BitmapImage _externalImage;

    /// <summary>
    /// Plain flags that raise no signal when changed.
    /// </summary>
    public bool buttonDrawingIsActive = false;
    public bool isCanvasActivated = false;
    public bool isCardClicked = false;

    #region NEW_PRESENTATIONS_ITEMS
    /// <summary>
    /// The shape objects exist from construction, so their getters return a usable instance before
    /// any drawing is signalled, unless something sets them to null.
    /// </summary>
    private Ellipse _elip = new Ellipse();
    private Rectangle _rect = new Rectangle();
    private ArrowLine _arrow = new ArrowLine();
    private PathFigure _brush = new PathFigure();
    private Path _currentPath = new Path();

    private TextBox _tb = new TextBox();

    public int textBoxID = 0;

    #endregion

    private object _lastObjectSelected;

    protected string _lastControlName;


    /// <summary>
    /// Only the text handlers below set this, to main or second. Other signals leave it as it was,
    /// so it describes only the last DrawText.
    /// </summary>
    private string _signalOwner;
    private double _brushSize;
    private long _videoPosition;
    private bool _whiteScreen;
    private bool _drawingOnOff;
    private bool _videoPlayPause;

    private int _cardActiveIndex;
    public int cardPrevIndex;
    public int imagesCollectionPointer;

    private int _cardForDelete;
    private PresentationCard _jumpTo;
    private StackPanel _stackPanel;
    private int[] _reorderIndexes;
    private newPCard _newCard;
    #endregion

    #region NEW_PRESENTATIONS_PROPERTIES
    /// <summary>
    /// Setters raise their signal on every assignment, even when the value is unchanged, so
    /// assigning the same value twice fires twice.
    /// </summary>
    public string DCTimer
    {

      get
      {
        return _DCTimer;
      }
      set
      {
        _DCTimer = value;
        NotifyPropertyChanged("TimerChanged");
      }
    }
    /// <summary>
    /// browserURL, lastObjectSelected, lastControlName and signalOwner raise nothing when set.
    /// </summary>
    public string browserURL
    {

      get
      {
        return _browserURL;
      }
      set
      {
        _browserURL = value;
      }
    }
    public BitmapImage externalImage
    {
      get
      {
        return _externalImage;
      }
      set
      {
        _externalImage = value;
        NotifyPropertyChanged("ReceivedExternalImage");
      }
    }
    public object lastObjectSelected
    {
      get
      {
        return _lastObjectSelected;
      }
      set
      {
        _lastObjectSelected = value;
      }
    }
    public string lastControlName
    {
      get
      {
        return _lastControlName;
      }
      set
      {
        _lastControlName = value;
      }
    }

    public string signalOwner
    {
      get
      {
        return _signalOwner;
      }
      set
      {
        _signalOwner = value;
      }
    }
    /// <summary>
    /// Write-only: true raises ShowCanvas and false raises HideCanvas. No value is kept, so
    /// listeners learn the state only from the name.
    /// </summary>
    public bool ShowHideCanvas
    {
      set
      {
        if (value)
          NotifyPropertyChanged("ShowCanvas");
        else
          NotifyPropertyChanged("HideCanvas");
      }
    }

    /// <summary>
    /// Same pattern: true raises Pause, false raises Resume.
    /// </summary>
    public bool PauseActive
    {
      set
      {
        if (value)
          NotifyPropertyChanged("Pause");
        else
          NotifyPropertyChanged("Resume");
      }
    }
    public double brushSize
    {
      get
      {
        return _brushSize;
      }
      set
      {
        _brushSize = value;
        NotifyPropertyChanged("BrushSizeChanged");
      }
    }

    public long videoPosition
    {
      get
      {
        return _videoPosition;
      }
      set
      {
        _videoPosition = value;
        NotifyPropertyChanged("SetVideoPosition");
      }

    }
    public bool whiteScreen
    {
      get
      {
        return _whiteScreen;
      }
      set
      {
        _whiteScreen = value;
        NotifyPropertyChanged("WhiteScreen");
      }
    }
    public bool DrawingOnOff
    {
      get
      {
        return _drawingOnOff;
      }
      set
      {
        _drawingOnOff = value;
        NotifyPropertyChanged("DrawingOnOff");
      }
    }
    public bool videoPlayPause
    {
      get
      {
        return _videoPlayPause;
      }
      set
      {
        _videoPlayPause = value;
        NotifyPropertyChanged("VideoPlayPause");
      }
    }

    /// <summary>
    /// Raises ChangeCard; cardPrevIndex beside it is a plain field this setter does not touch.
    /// </summary>
    public int cardActiveIndex
    {
      get
      {
        return _cardActiveIndex;
      }
      set
      {
        _cardActiveIndex = value;

        NotifyPropertyChanged("ChangeCard");
      }
    }

    public int cardForDelete
    {
      get
      {
        return _cardForDelete;
      }
      set
      {
        _cardForDelete = value;
        NotifyPropertyChanged("DeleteCard");
      }
    }

    public PresentationCard jumpTo
    {
      get
      {
        return _jumpTo;
      }
      set
      {
        _jumpTo = value;
        NotifyPropertyChanged("JumpTo");
      }
    }

    /// <summary>
    /// Assigning a panel raises CardsReordered, while assigning reorderIndexes raises ReorderCards,
    /// so a listener must match the name it expects.
    /// </summary>
    public StackPanel stackPanel
    {
      get
      {
        return _stackPanel;
      }
      set
      {
        _stackPanel = value;
        NotifyPropertyChanged("CardsReordered");
      }
    }

    public int[] reorderIndexes
    {
      get
      {
        return _reorderIndexes;
      }
      set
      {
        _reorderIndexes = value;
        NotifyPropertyChanged("ReorderCards");
      }
    }
    /// <summary>
    /// Since newPCard is a struct, only assigning this property raises AddNewCard; the getter hands
    /// back a copy.
    /// </summary>
    public newPCard NewPresentationCard
    {
      get
      {
        return _newCard;
      }
      set
      {
        _newCard = value;
        NotifyPropertyChanged("AddNewCard");
      }
    }

    /// <summary>
    /// Set and read without any signal.
    /// </summary>
    private MainImageSizes _miMainScreen;
    private MainImageSizes _miSecondScreen;

    public MainImageSizes miMainScreen
    {
      get
      {
        return _miMainScreen;
      }
      set
      {
        _miMainScreen = value;
      }
    }
    public MainImageSizes miSecondScreen
    {
      get
      {
        return _miSecondScreen;
      }
      set
      {
        _miSecondScreen = value;
      }
    }

    public Rectangle rect
    {
      get
      {
        return _rect;
      }
      set
      {
        _rect = value;
        NotifyPropertyChanged("DrawRectangle");
      }
    }

    public Ellipse elip
    {
      get
      {
        return _elip;
      }
      set
      {
        _elip = value;
        NotifyPropertyChanged("DrawCircle");
      }
    }

    public ArrowLine arrow
    {
      get
      {
        return _arrow;
      }
      set
      {
        _arrow = value;
        NotifyPropertyChanged("DrawArrow");
      }
    }

    /// <summary>
    /// brush raises nothing; a stroke is signalled only when currentPath is assigned, as DrawBrush.
    /// </summary>
    public PathFigure brush
    {
      get
      {
        return _brush;
      }
      set
      {
        _brush = value;
      }
    }

    public Path currentPath
    {
      get
      {
        return _currentPath;
      }
      set
      {
        _currentPath = value;
        NotifyPropertyChanged("DrawBrush");
      }
    }


    public TextBox tb
    {
      get
      {
        return _tb;
      }
      set
      {
        _tb = value;
      }
    }

    /// <summary>
    /// Public field with no signal, and nothing in this class reads it.
    /// </summary>
    public ContentControl ccForTb;


    /// <summary>
    /// Each text handler records which screen the change came from, takes the sender as the current
    /// text box, then raises DrawText. The listener can rely on signalOwner and tb being set before
    /// the signal. The Main pair sets main and the Second pair sets second.
    /// </summary>
    private void _tb_TextChangedMain(object sender, TextChangedEventArgs e)
    {
      _signalOwner = "main";
      _tb = (TextBox)sender;
      NotifyPropertyChanged("DrawText");
    }

    private void _tb_TextChangedSecond(object sender, TextChangedEventArgs e)
    {
      _signalOwner = "second";
      _tb = (TextBox)sender;
      NotifyPropertyChanged("DrawText");
    }

    /// <summary>
    /// A key release takes the same three steps as a text change.
    /// </summary>
    private void _tb_PreviewKeyUpMain(object sender, KeyEventArgs e)
    {
      _signalOwner = "main";
      _tb = (TextBox)sender;
      NotifyPropertyChanged("DrawText");
    }

    private void _tb_PreviewKeyUpSecond(object sender, KeyEventArgs e)
    {
      _signalOwner = "second";
      _tb = (TextBox)sender;
      NotifyPropertyChanged("DrawText");
    }

    #endregion

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Public, so other code can raise any name, including names no setter uses; nothing happens
    /// when there are no subscribers.
    /// </summary>
    public void NotifyPropertyChanged(String PropertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
      }
    }

    #endregion

  }
}
