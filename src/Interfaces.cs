/*
 * Contracts between the core, its parts and the host. ICaldevanCore gathers the session, the
 * logic, session control, navigation, diagnostics, purchasing and the UI side, together with
 * culture, environment and the calls that hand sign-in, subscription, purchase and messages to the
 * UI. ICaldevanSession describes the signed-in account; its nullable flags and its language each
 * have a change event. ILogicCore exposes the guide as read-only observable collections and starts
 * asynchronous lookups whose results arrive through callbacks. ISessionCore signs in and out and
 * reports through its completed events. ICaldevanUICore is implemented by the host, which supplies
 * the frame and the pages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Caldevan.Logic;
using Caldevan.Services.Purchasing;

namespace Caldevan
{
    public interface ICaldevanCore
    {
        event RoutedPropertyChangedEventHandler<CultureInfo> CurrentCultureChanged;

        /// <summary>
        /// When the core started.
        /// </summary>
        DateTime StartupTime { get; }
        string Version { get; }
        ICaldevanSession CurrentSession { get; }
        ILogicCore LogicCore { get; }
        ISessionCore SessionCore { get; }
        INavigationCore NavigationCore { get; }
        IDiagnosticCore DiagnosticCore { get; }
        IPurchasingCore PurchasingCore { get; }
        ICaldevanUICore UICore { get; }
        /// <summary>
        /// Settable; changes are announced through CurrentCultureChanged.
        /// </summary>
        CultureInfo CurrentCulture { get; set; }
        string CurrentCultureCode { get; }
        CaldevanEnvironment Environment { get; }

        void Initialize();
        void Login();
        void Logout();
        void Login(Action<ICaldevanSession> callback);
        void Logout(Action<ICaldevanSession> callback);
        void Subscribe();
        void Purchase(MediaInfo media);
        void Subscribe(Action callback);
        void Purchase(MediaInfo media, Action<MediaInfo> callback);
        void ShowMessageBox(string title, object content);
    }

    public interface ICaldevanSession
    {
        /// <summary>
        /// The events carry the old and new values of the nullable flags, so a listener can tell
        /// "unknown" (null) from false.
        /// </summary>
        event RoutedPropertyChangedEventHandler<bool?> IsAuthenticatedChanged;
        event RoutedPropertyChangedEventHandler<CultureInfo> LanguageChanged;
        event RoutedPropertyChangedEventHandler<bool?> HasIPTVChanged;
        event RoutedPropertyChangedEventHandler<bool?> HasLiveTVChanged;

        bool? IsAuthenticated { get; }
        CaldevanSessionType Type { get; }
        /// <summary>
        /// Session token; DRMLicenseAcquirer sends it as the token of a licence request.
        /// </summary>
        Guid Token { get; }
        string Identifier { get; }
        string Name { get; }
        CultureInfo Language { get; }
        bool? HasIPTV { get; }
        bool? HasLiveTV { get; }
    }

    public interface ILogicCore
    {
        void Initialize();
        void Subscribe(AsyncCompletedEventHandler completedHandler, object state);
        void Purchase(MediaInfo media, MediaCompletedEventHandler completedHandler, object state);
        /// <summary>
        /// The returned collections are read-only wrappers; a caller who keeps one sees later
        /// changes through its collection-change notifications.
        /// </summary>
        ReadOnlyObservableCollection<ChannelInfo> GetLiveChannels();
        ReadOnlyObservableCollection<ProgramInfo> GetLivePrograms();
        ReadOnlyObservableCollection<MediaCategoryInfo> GetLiveEventCategories();
        ReadOnlyObservableCollection<ProgramInfo> GetLiveEvents();
        ReadOnlyObservableCollection<ProgramInfo> GetLiveEventsToday();
        /// <summary>
        /// Gives a licence acquirer for a movie's protected stream.
        /// </summary>
        LicenseAcquirer GetMovieLicenseAcquirer(MediaInfo media);
        void UpdateMediaAsync(MediaInfo media);
        /// <summary>
        /// The handler receives the items that match the value within the given view.
        /// </summary>
        void SearchMediaAsync(CaldevanViews view, string value, Action<IEnumerable<MediaInfo>> handler);
        /// <summary>
        /// Each stream call reports the media together with the stream address it resolved.
        /// </summary>
        void GetLiveTVStream(MediaInfo media, MediaStreamInfo mediaStream, Action<MediaInfo, Uri> handler);
        void GetLiveEventStream(MediaInfo media, MediaStreamInfo mediaStream, Action<MediaInfo, Uri> handler);
        void GetClipStream(MediaInfo media, MediaStreamInfo mediaStream, Action<MediaInfo, Uri> handler);
        void GetMovieStream(MediaInfo media, Action<MediaInfo, Uri> handler);
        void GetMovieTrailerStream(MediaInfo media, Action<MediaInfo, Uri> handler);
        ReadOnlyObservableCollection<ProgramInfo> GetLiveEventsOrdered();
        ReadOnlyObservableCollection<MediaInfo> GetRadioChannels();
        ReadOnlyObservableCollection<MediaInfo> GetInternetRadioChannels();
        ReadOnlyObservableCollection<MediaCategoryInfo> GetClipCategories();
        ReadOnlyObservableCollection<MediaCategoryInfo> GetSportCategories();
        /// <summary>
        /// Movie categories are requested per language.
        /// </summary>
        ReadOnlyObservableCollection<MediaCategoryInfo> GetMovieCategories(CultureInfo language);
        ReadOnlyObservableCollection<MediaInfo> GetLiveHighlights();
        ReadOnlyObservableCollection<MediaInfo> GetLiveEventsHighlights();
        ReadOnlyObservableCollection<MediaInfo> GetMovieHighlights();
        ReadOnlyObservableCollection<MediaInfo> GetClipHighlights();
        ReadOnlyObservableCollection<MediaInfo> GetMoviesOrdered();
    }

    public interface ISessionCore
    {
        event CaldevanSessionCompletedEventHandler LoginCompleted;
        event CaldevanSessionCompletedEventHandler LogoutCompleted;

        void LoginAsync();
        /// <summary>
        /// The flag chooses whether the sign-in is kept permanently.
        /// </summary>
        void LoginAsync(string username, string password, bool permanent);
        /// <summary>
        /// Signs in with a phone number and a token instead of a password.
        /// </summary>
        void LoginWithTokenAsync(string msisdn, string token, bool permanent);
        void LogoutAsync();
    }

    public interface INavigationCore
    {
        Frame Frame { get; }
        CaldevanViews CurrentView { get; }

        void Initialize(Frame frame);
        void Navigate(CaldevanViews view);
        void Navigate(CaldevanViews view, CaldevanViewActions action, MediaInfo media);
        void Navigate(CaldevanViews view, CaldevanViewActions action, string identifier);
        void OpenExternalUri(Uri uri);
        /// <summary>
        /// Opens the address in a popup of the given width and height.
        /// </summary>
        void OpenExternalPopup(Uri uri, double width, double height);
    }

    public interface IPurchasingCore
    {
        event RoutedPropertyChangedEventHandler<PurchasingSubscription> SubscriptionChanged;
    }

    /// <summary>
    /// Has no members.
    /// </summary>
    public interface IDiagnosticCore
    {
    }

    /// <summary>
    /// The phone app's side: its frame and the pages it shows when the core hands over.
    /// </summary>
    public interface ICaldevanUICore
    {
        /// <summary>
        /// The frame the core navigates in.
        /// </summary>
        Frame Frame { get; }

        /// <summary>
        /// Each On method receives what its page needs and a callback of the matching type.
        /// </summary>
        void OnLogin(ICaldevanSession session, Action<ICaldevanSession> callback);
        void OnLogout(ICaldevanSession session, Action<ICaldevanSession> callback);
        void OnSubscribe(Action callback);
        void OnPurchase(MediaInfo media, Action<MediaInfo> callback);
        void OnShowMessageBox(string title, object content);
    }
}
