/*
 * Runs a step-by-step tutorial overlay: a half-transparent backdrop holds one purple tooltip that
 * shows the current step's title, description, counter and tap hint. Start takes a list of steps,
 * shows the overlay and renders step zero. Each tap on the backdrop or tooltip moves to the next
 * step through OnOverlayTapped. After the last step, a tap hides the overlay and raises Completed.
 * The step list and the index are shared by all three methods.
 */
using munificence.MoblieApp.Models;

namespace munificence.MoblieApp.Views.Controls;

public class CoachMarkOverlay : ContentView
{
    /// <summary>
    /// Start sets these two fields and taps advance them. _currentStepIndex indexes into _steps.
    /// </summary>
    private List<CoachMarkStep> _steps = [];
    private int _currentStepIndex;

    private readonly Grid _backdrop;
    private readonly Frame _tooltipFrame;
    private readonly Label _titleLabel;
    private readonly Label _descriptionLabel;
    private readonly Label _counterLabel;
    private readonly Label _hintLabel;

    public event EventHandler? Completed;

    public CoachMarkOverlay()
    {
        // The overlay stays hidden until Start receives at least one step.
        IsVisible = false;
        BackgroundColor = Colors.Transparent;

        _titleLabel = new Label
        {
            FontSize = 20,
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.White,
            HorizontalTextAlignment = TextAlignment.Center
        };

        _descriptionLabel = new Label
        {
            FontSize = 15,
            TextColor = Color.FromArgb("#E0E0E0"),
            HorizontalTextAlignment = TextAlignment.Center,
            LineBreakMode = LineBreakMode.WordWrap
        };

        _counterLabel = new Label
        {
            FontSize = 12,
            TextColor = Color.FromArgb("#AAAAAA"),
            HorizontalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 8, 0, 0)
        };

        _hintLabel = new Label
        {
            FontSize = 13,
            TextColor = Color.FromArgb("#BBBBBB"),
            HorizontalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 12, 0, 0)
        };

        _tooltipFrame = new Frame
        {
            Padding = new Thickness(24, 20),
            CornerRadius = 16,
            BackgroundColor = Color.FromArgb("#512BD4"),
            HasShadow = true,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            MaximumWidthRequest = 340,
            Margin = new Thickness(24),
            Content = new VerticalStackLayout
            {
                Spacing = 8,
                Children = { _titleLabel, _descriptionLabel, _counterLabel, _hintLabel }
            }
        };

        // The grid fills the control with 50% black, which dims the page beneath. The tooltip sits
        // centred in it until a step repositions it.
        _backdrop = new Grid
        {
            BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
            Children = { _tooltipFrame }
        };

        // Both backdrop and tooltip respond to tap to advance
        var tapGesture = new TapGestureRecognizer();
        tapGesture.Tapped += OnOverlayTapped;
        _backdrop.GestureRecognizers.Add(tapGesture);

        var frameTapGesture = new TapGestureRecognizer();
        frameTapGesture.Tapped += OnOverlayTapped;
        _tooltipFrame.GestureRecognizers.Add(frameTapGesture);

        Content = _backdrop;
        InputTransparent = false;
    }

    public void Start(List<CoachMarkStep> steps)
    {
        // With a null or empty list the overlay stays hidden, and Completed is never raised for
        // that call.
        if (steps == null || steps.Count == 0)
            return;

        // The caller's list is kept by reference rather than copied, so later changes to it affect
        // the tour.
        _steps = steps;
        _currentStepIndex = 0;
        IsVisible = true;
        ShowCurrentStep();
    }

    private void ShowCurrentStep()
    {
        // Callers only reach this with an index below _steps.Count, so the lookup stays in range.
        var step = _steps[_currentStepIndex];
        _titleLabel.Text = step.Title;
        _descriptionLabel.Text = step.Description;
        // The index is zero-based, so the first of three steps reads "1 of 3".
        _counterLabel.Text = $"{_currentStepIndex + 1} of {_steps.Count}";

        var isLast = _currentStepIndex == _steps.Count - 1;
        _hintLabel.Text = isLast ? "Tap to finish" : "Tap to continue";

        // Top pins the tooltip near the top with an 80 margin above it, and Bottom pins it near
        // the bottom with 80 below. Any other position centres it with 24 on every side.
        _tooltipFrame.VerticalOptions = step.Position switch
        {
            CoachMarkPosition.Top => LayoutOptions.Start,
            CoachMarkPosition.Bottom => LayoutOptions.End,
            _ => LayoutOptions.Center
        };

        _tooltipFrame.Margin = step.Position switch
        {
            CoachMarkPosition.Top => new Thickness(24, 80, 24, 24),
            CoachMarkPosition.Bottom => new Thickness(24, 24, 24, 80),
            _ => new Thickness(24)
        };
    }

    private void OnOverlayTapped(object? sender, TappedEventArgs e)
    {
        // With three steps, the first two taps show steps 2 and 3. The third tap makes the index
        // 3, which hides the overlay and fires Completed.
        _currentStepIndex++;

        if (_currentStepIndex >= _steps.Count)
        {
            IsVisible = false;
            Completed?.Invoke(this, EventArgs.Empty);
        }
        else
        {
            ShowCurrentStep();
        }
    }
}
