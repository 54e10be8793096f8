/*
 * An image view that pans with one finger and pinch-zooms, applying both through ImageMatrix. Each
 * touch event copies the current matrix, derives the image's on-screen bounds, and feeds the event
 * to a ScaleGestureDetector whose callbacks compute the step factor scaleBy. It then translates or
 * scales the copy and writes it back. The matrix seen on the first touch is kept as the baseline.
 * On lift, the image animates back to that baseline if zoomed below it; otherwise it is shifted so
 * no gap shows at an edge, and any axis smaller than the view is centered.
 */
namespace Paprika.Android.Views;

using global::Android.Content;
using global::Android.Graphics;
using global::Android.Util;
using global::Android.Views;
using global::Android.Widget;
using AndroidX.Transitions;
using ViewGroup = global::Android.Views.ViewGroup;

public class Zoomage : ImageView, ScaleGestureDetector.IOnScaleGestureListener
{
    /// <summary>
    /// Values of the matrix at the first touch. They are the reference for the zoom limits and
    /// CurrentScaleFactor, and stay null until then.
    /// </summary>
    float[] startValues;

    float lastX;
    float lastY;

    Matrix matrix = new Matrix();
    Matrix startMatrix = new Matrix();
    /// <summary>
    /// Android matrix layout: index 0 is x scale, 2 is x translation, 4 is y scale and 5 is y
    /// translation.
    /// </summary>
    float[] matrixValues = new float[9];

    float startScale = 1f;
    float scaleBy = 1f;
    RectF bounds = new RectF();

    /// <summary>
    /// Pointer count from the previous event, used to spot fingers being added or lifted.
    /// </summary>
    int pointerCount = 1;

    ScaleGestureDetector scaleDetector;

    public Zoomage(Context context, IAttributeSet attrs) : base(context, attrs)
    {
        Initialize();
    }

    public Zoomage(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
    {
        Initialize();
    }

    float CurrentDisplayedWidth => Drawable.IntrinsicWidth * matrixValues[0];
    float CurrentDisplayedHeight => Drawable.IntrinsicHeight * matrixValues[4];
    /// <summary>
    /// Ratio of the current to the baseline x scale; a baseline of 1.0 and a current scale of 2.5
    /// give 2.5. It is 1 before the first touch.
    /// </summary>
    float CurrentScaleFactor
    {
        get
        {
            if (matrixValues != null && startValues != null)
            {
                return matrixValues[0] / startValues[0];
            }
            return 1f;
        }
    }

    void Initialize()
    {
        scaleDetector = new ScaleGestureDetector(Context, this);
    }

    public override bool OnTouchEvent(MotionEvent e)
    {
        if (CurrentScaleFactor > 1f)
        {
            // While zoomed in, stops the parent from taking over the drag, so panning goes to this
            // view.
            Parent.RequestDisallowInterceptTouchEvent(true);
        }

        if (GetScaleType() != ScaleType.Matrix)
        {
            // ImageMatrix is only applied in the Matrix scale type.
            SetScaleType(ScaleType.Matrix);
        }

        if (startValues == null)
        {
            startValues = new float[9];
            // Copies the current ImageMatrix on the first touch, so the position shown then
            // becomes the baseline.
            startMatrix = new Matrix(ImageMatrix);
            startMatrix.GetValues(startValues);
        }

        matrix.Set(ImageMatrix);
        matrix.GetValues(matrixValues);

        UpdateBounds(matrixValues);

        scaleDetector.OnTouchEvent(e);

        // Resetting the last focus when a finger goes down or the count changes keeps the focus
        // jump between one and two fingers from being read as a pan.
        if (e.ActionMasked == MotionEventActions.Down || e.PointerCount != pointerCount)
        {
            lastX = scaleDetector.FocusX;
            lastY = scaleDetector.FocusY;
        }

        if (e.ActionMasked == MotionEventActions.Move)
        {
            var x = scaleDetector.FocusX;
            var y = scaleDetector.FocusY;

            // Panning and scaling exclude each other on a move. Without a scale gesture the focus
            // delta pans; during one, the image scales around the focus.
            if (!scaleDetector.IsInProgress)
            {
                var (dx, dy) = GetTranslation(x, y, lastX, lastY);
                matrix.PostTranslate(dx, dy);
            }

            if (scaleDetector.IsInProgress)
            {
                matrix.PostScale(scaleBy, scaleBy, x, y);
            }

            ImageMatrix = matrix;

            lastX = x;
            lastY = y;
        }

        if (e.ActionMasked == MotionEventActions.Up)
        {
            scaleBy = 1f;
            ResetImage();
        }

        pointerCount = e.PointerCount;
        return true;
    }

    void ResetImage()
    {
        // When zoomed out below the baseline, the image animates back to the first-touch matrix
        // instead of having its edges snapped.
        if (matrixValues[0] < startValues[0])
        {
            AnimateToMatrix(startMatrix);
            return;
        }

        var values = new float[9];
        matrix.GetValues(values);

        // Example: with Width 1000 and a displayed width of 600, the x translation becomes 200,
        // centering the image.
        if (CurrentDisplayedWidth > Width)
        {
            if (bounds.Left > 0)
            {
                values[2] = 0;
            }
            else if (bounds.Right < Width)
            {
                // When the right edge sits inside the view, the image moves right by the gap, so
                // the right edge lands on the view's edge.
                values[2] += Width - bounds.Right;
            }
        }
        else if (CurrentDisplayedWidth < Width)
        {
            values[2] = (Width - CurrentDisplayedWidth) / 2f;
        }

        if (CurrentDisplayedHeight > Height)
        {
            if (bounds.Top > 0)
            {
                values[5] = 0;
            }
            else if (bounds.Bottom < Height)
            {
                values[5] += Height - bounds.Bottom;
            }
        }
        else if (CurrentDisplayedHeight < Height)
        {
            values[5] = (Height - CurrentDisplayedHeight) / 2f;
        }

        var resetMatrix = new Matrix();
        resetMatrix.SetValues(values);
        ImageMatrix = resetMatrix;
    }

    void AnimateToMatrix(Matrix matrix)
    {
        // Starting a delayed transition on the parent before setting ImageMatrix lets
        // ChangeImageTransform animate from the old matrix to the new one.
        TransitionManager.BeginDelayedTransition(
            Parent as ViewGroup,
            new TransitionSet()
                .AddTransition(new ChangeBounds())
                .AddTransition(new ChangeImageTransform()));
        ImageMatrix = matrix;
    }

    (float, float) GetTranslation(float newX, float newY, float lastX, float lastY)
    {
        var dx = newX - lastX;
        var dy = newY - lastY;

        // Clamps dx so neither horizontal edge is dragged inside the view. For example,
        // bounds.Left -50 and dx 80 give dx 50, leaving the left edge at 0. If the image is no
        // wider than the view, horizontal movement is dropped.
        if (CurrentDisplayedWidth > Width)
        {
            if (bounds.Left + dx > 0)
            {
                dx = -bounds.Left;
            }
            else if (bounds.Right + dx < Width)
            {
                dx = Width - bounds.Right;
            }
        }
        else
        {
            dx = 0;
        }

        if (CurrentDisplayedHeight > Height)
        {
            if (bounds.Top + dy > 0)
            {
                dy = -bounds.Top;
            }
            else if (bounds.Bottom + dy < Height)
            {
                dy = Height - bounds.Bottom;
            }
        }
        else
        {
            dy = 0;
        }

        return (dx, dy);
    }

    void UpdateBounds(float[] values)
    {
        bounds.Left = values[2];
        bounds.Top = values[5];
        // Right and bottom are the drawable's intrinsic size times the scale, plus the
        // translation.
        bounds.Right = Drawable.IntrinsicWidth * values[0] + values[2];
        bounds.Bottom = Drawable.IntrinsicHeight * values[4] + values[5];
    }

    //
    //  Scale gesture detection
    //

    public bool OnScale(ScaleGestureDetector detector)
    {
        // Returning false below makes the detector keep ScaleFactor relative to the gesture start.
        // So startScale times it is the target scale, and dividing by the current scale gives this
        // move's step. A start of 2, factor 1.5 and current scale 2.4 give 1.25.
        scaleBy = startScale * detector.ScaleFactor / matrixValues[0];

        // Limits the resulting scale to between 0.6 and 6 times the baseline; a baseline of 0.5
        // allows 0.3 to 3.
        var minScaleFactor = 0.6f * startValues[0];
        var maxScaleFactor = 6.0f * startValues[0];
        var scale = matrixValues[0];
        var scaleFactor = scaleBy * scale;

        if (scaleFactor < minScaleFactor)
        {
            scaleBy = minScaleFactor / scale;
        }
        else if (scaleFactor > maxScaleFactor)
        {
            scaleBy = maxScaleFactor / scale;
        }

        return false;
    }

    public bool OnScaleBegin(ScaleGestureDetector detector)
    {
        // Captures the x scale when the pinch begins, for OnScale's target scale.
        startScale = matrixValues[0];
        return true;
    }

    public void OnScaleEnd(ScaleGestureDetector detector) { }
}
