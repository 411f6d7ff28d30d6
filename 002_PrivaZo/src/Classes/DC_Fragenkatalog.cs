/*
 * Bindable state for a question view. Setting a property raises PropertyChanged with an event name
 * rather than the property name. A new currentQuestion raises drawQuestion and isVideoPlaying
 * raises VideoPlayPause. showComment and showAnswers raise ShowComment or HideComment, and
 * ShowAnswers or HideAnswers, depending on the new value. Listeners must therefore match these
 * strings, not the property names. signalOwner raises nothing, and the other setters fire on every
 * assignment, even when the value is unchanged.
 */
using System;
using System.Windows;
using System.Data.SQLite;
using System.ComponentModel;
using System.Data.OleDb;

namespace PrivaZo.Classes
{
    class DC_Fragenkatalog : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void NotifyPropertyChanged(String PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        #region Properties
        private String _signalOwner;
        public String signalOwner
        {
            get { return _signalOwner; }
            set { _signalOwner = value; }
        }

        private dQuestion _currentQuestion;
        public dQuestion currentQuestion
        {
            get { return _currentQuestion; }
            set
            {
                _currentQuestion = value;
                NotifyPropertyChanged("drawQuestion");
            }
        }

        private Boolean _isVideoPlaying;
        public Boolean isVideoPlaying
        {
            get { return _isVideoPlaying; }
            set
            {
                _isVideoPlaying = value;
                NotifyPropertyChanged("VideoPlayPause");
            }
        }

        private Boolean _showComment;
        public Boolean showComment
        {
            get { return _showComment; }
            set
            {
                _showComment = value;
                if(value)
                    NotifyPropertyChanged("ShowComment");
                else
                    NotifyPropertyChanged("HideComment");
            }
        }

        private Boolean _showAnswers;
        public Boolean showAnswers
        {
            get { return _showAnswers; }
            set
            {
                _showAnswers = value;
                if (value)
                    NotifyPropertyChanged("ShowAnswers");
                else
                    NotifyPropertyChanged("HideAnswers");
            }
        }
        #endregion
    }
}
