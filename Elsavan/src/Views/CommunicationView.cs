/*
 * Builds a full-screen black communication screen entirely in code, with no state or methods of
 * its own. Every child is created once in the constructor, and later changes arrive only through
 * bindings to the BindingContext. Bound values flow into the title, spinner, status text, progress
 * ring and cancel button text, and a tap on the button runs the bound command. The nested grids
 * place each piece: a title band with a spinner, the status line, a stacked progress ring and
 * logo, and a fixed-height cancel row.
 */
using Elsavan.Controls;
using System;
using Xamarin.Forms;

namespace Elsavan.Views
{
    /// <summary>
    /// Screen shown during device communication; every dynamic value comes from string-path
    /// bindings, so the BindingContext must expose CommunicationTitleText, IsScanning, Status,
    /// Progress, CancelButtonText and CancelTapCommand, or those parts stay blank without error.
    /// </summary>
    public class CommunicationView : ContentView
    {
        /// <summary>
        /// Reads Application.Current.Resources twice for "HandsetFontStyle", so the application and
        /// its resources must exist before this view is constructed. Because of the "as Style"
        /// casts, a non-Style entry leaves both labels on their default style instead of throwing.
        /// The inner title grid has no Row call, so it lands in row 0. The empty grid added to row
        /// 2 after the logo grid shares that cell and sits over it. The cancel button is fixed at
        /// 60 high inside the 80-unit row and centred, so about 10 units stay free above and below
        /// it.
        /// </summary>
        public CommunicationView()
        {
            // Four rows: title band and status take their natural height, the logo row takes all
            // remaining space, and the cancel button gets a fixed 80 units.
            Content = new Grid
            {
                BackgroundColor = Color.Black,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(80, GridUnitType.Absolute) }
                },
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    new Grid()
                    {
                        // The outer star columns split leftover width equally, so the auto-sized
                        // title in column 1 stays centred while the spinner sits in the right-hand
                        // column.
                        RowDefinitions =
                        {
                            new RowDefinition  { Height = GridLength.Auto },
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                            new RowDefinition { Height = GridLength.Auto }
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = GridLength.Auto },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                        },
                        Children =
                        {
                            new BoxView
                            {
                                // Half-unit lines across all three columns mark the top and bottom
                                // edges of the title band; the second sits in row 2 so it stays
                                // below the title.
                                BackgroundColor = Color.FromHex("#007aff"),
                                HeightRequest = 0.5,
                                VerticalOptions =  LayoutOptions.Start
                            }.Column(0).ColumnSpan(3),
                            new ExtendedLabel
                            {
                                FontSize = 30,
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.Center,
                                TextColor = Color.White,
                                BackgroundColor = Color.Black,
                                Style=Application.Current.Resources["HandsetFontStyle"] as Style,
                                ResizeTextMaxLines = 1,
                               }.Bind(Label.TextProperty, "CommunicationTitleText").Row(1).Column(1),
                            new ActivityIndicator
                            {
                                Color = Color.White,
                                IsVisible = true,
                                VerticalOptions  = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.Center,
                            }.Bind(ActivityIndicator.IsRunningProperty,"IsScanning").Column(2).Row(1),
                            new BoxView
                            {
                                BackgroundColor = Color.FromHex("#007aff"),
                                HeightRequest = 0.5,
                                VerticalOptions =  LayoutOptions.Start
                            }.Column(0).ColumnSpan(3).Row(2)
                        }
                    },
                    new ExtendedLabel
                    {
                        FontSize = 30,
                        TextColor = Color.White,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        Style=Application.Current.Resources["HandsetFontStyle"] as Style
                    }.Bind(Label.TextProperty, "Status").Row(1),
                    new Grid
                    {
                        VerticalOptions =LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        BackgroundColor = Color.Transparent,
                        Padding = new Thickness(0,10,0,0),
                        RowSpacing = 0,
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(1.5,GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(8,GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(1.5,GridUnitType.Star) },
                        },
                        Children =
                        {
                            new BoxView
                            {
                                // Side columns are 1.5 of 11 star units each, leaving 8 of 11
                                // (about 73%) of the width to the logo; the black fill hides
                                // anything spilling past the centre column.
                                BackgroundColor = Color.Black,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions =  LayoutOptions.FillAndExpand,
                            }.Column(0),
                            new Grid() // Avatar
                            {
                                Margin = new Thickness(0, 0, 10, 0),
                                Children =
                                {
                                    new CircularProgressControlNew
                                    {
                                        // The ring, overlay and animated logo are stacked in one
                                        // grid cell at the same 200x200 size, and later children
                                        // draw on top, so the overlay and logo cover the ring;
                                        // reordering them changes what is visible.
                                        Margin = new Thickness(18,0,0,0),
                                        WidthRequest = 200,
                                        HeightRequest = 200,
                                        VerticalOptions = LayoutOptions.Center,
                                        HorizontalOptions = LayoutOptions.Center,
                                    }.Bind(CircularProgressControlNew.SmoothValueProperty, "Progress"),
                                    new Image
                                    {
                                        Source = "CircleOverlay.png",
                                        WidthRequest = 200, HeightRequest = 200,
                                        VerticalOptions  = LayoutOptions.Center,
                                        HorizontalOptions = LayoutOptions.Center,
                                    },
                                    new AnimatedOpacityImage
                                    {
                                       Source="Mercury_M_And_Bacon.png",
                                       WidthRequest = 200, HeightRequest = 200,
                                       VerticalOptions  = LayoutOptions.Center,
                                       HorizontalOptions = LayoutOptions.Center,
                                    }
                                }
                            }.Column(1),
                            new BoxView
                            {
                                BackgroundColor = Color.Black,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions =  LayoutOptions.FillAndExpand,
                            }.Column(2),
                        }
                    }.Row(2),
                    new Grid()
                    {
                        BackgroundColor = Color.FromHex("0x00FFFFFF"),
                    }.Row(2),
                    new Button
                    {
                        Margin = 0,
                        HeightRequest = 60,
                        WidthRequest = 150,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Padding = new Thickness(20,0),
                        TextColor = Color.White,
                        FontFamily = "RobotoRegular",
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                        BackgroundColor = Color.FromHex("#007aff"),
                    }.Bind(Button.TextProperty, "CancelButtonText").Bind(Button.CommandProperty, "CancelTapCommand").Row(3),
                }
            };
        }
    }
}
