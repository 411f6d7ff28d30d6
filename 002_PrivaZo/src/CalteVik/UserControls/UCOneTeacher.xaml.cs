/*
 * Shows one teacher's name and first/last name in two labels and keeps the id and name given to
 * its constructor. Each of its four buttons re-raises a public event with the control itself as
 * sender. A listener subscribed to every entry can then read ID or teacherName from the sender to
 * know which teacher was chosen.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalteVik.UserControls
{
  /// <summary>
  /// Interaction logic for ucOneTeacher.xaml
  /// </summary>
  public partial class ucOneTeacher : UserControl
  {
    private string sID;
    private string sTeacherName;


    #region USER_INTERFACE

    public event RoutedEventHandler ClickEditTeacher;
    public event RoutedEventHandler ClickDeleteTeacher;
    public event RoutedEventHandler ClickDownloadMedia;
    public event RoutedEventHandler ClickUploadMedia;


    public string ID
    {
      get
      {
        return sID;
      }
    }

    public string teacherName
    {
      get
      {
        return sTeacherName;
      }
    }
    public ucOneTeacher(string TeacherName, string FirstLastName, string id)
    {
      InitializeComponent();

      lTeacherName.Content = TeacherName;
      lFirstLastname.Content = FirstLastName;
      sID = id;
      sTeacherName = TeacherName;
    }

    /// <summary>
    /// Leaves ID and teacherName null, and the labels keep whatever the markup gives them.
    /// </summary>
    public ucOneTeacher()
    {
      InitializeComponent();
    }
    #endregion

    #region BUTTON_HANDLERS

    private void BEditTeacher_Click(object sender, RoutedEventArgs e)
    {
      // This is a plain delegate call, not a routed event, so only direct subscribers hear it, and
      // the call is skipped when there are none.
      if (ClickEditTeacher != null)
      {
        ClickEditTeacher(this, new RoutedEventArgs());
      }
    }

    private void BDeleteTeacher_Click(object sender, RoutedEventArgs e)
    {
      if (ClickDeleteTeacher != null)
      {
        ClickDeleteTeacher(this, new RoutedEventArgs());
      }
    }

    private void BDownloadMedia_Click(object sender, RoutedEventArgs e)
    {
      if (ClickDownloadMedia != null)
      {
        ClickDownloadMedia(this, new RoutedEventArgs());
      }
    }

    private void BUploadMedia_Click(object sender, RoutedEventArgs e)
    {
      if (ClickUploadMedia != null)
      {
        ClickUploadMedia(this, new RoutedEventArgs());
      }
    }
    #endregion
  }
}
