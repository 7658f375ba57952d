/*
 * Lets users pick, order and format the data fields that go into exported CSV output, passing each
 * change to the view model. A drag runs through three canvas handlers in order. Mouse down records
 * the card and its source list. Mouse move turns the press into a drag once the pointer passes the
 * system threshold. Mouse up then moves, inserts or removes the field. Double-clicks either append
 * an available field or open an edit popup whose Confirm handler validates the text and calls
 * ModifyDataField, and viewModel.DragDataField holds the field in both paths.
 */
using FlowHubGUI.ViewModel;
using FlowHubCommon.Models;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using FlowHubGUI.Utilities;
using System;
using Cannonlog;
using FlowHubGUI.Controls;


namespace FlowHubGUI.Pages;

/// <summary>
/// Interaction logic for OutputFormat.xaml
/// </summary>
public partial class OutputFormat : Page
{
    /// <summary>
    /// Every handler reads and writes this view model; its Bindable values drive the popup and
    /// drag-card visibility.
    /// </summary>
    private readonly VMOutputFormat viewModel;
    /// <summary>
    /// Set on mouse down and cleared once the drag starts or the button is released, so each press
    /// is checked against the drag threshold only once.
    /// </summary>
    private bool isStartDrag = false;
    /// <summary>
    /// Page coordinates of the last press, used as the origin for the drag-distance check.
    /// </summary>
    private Point clickPos = new Point(0, 0);

    public OutputFormat(VMOutputFormat viewModel)
    {
        this.viewModel = viewModel;
        // DataContext is assigned before InitializeComponent so that bindings find the view model
        // when the XAML loads.
        DataContext = this.viewModel;
        InitializeComponent();
        
        // The named list views exist only after InitializeComponent. The mouse handlers read their
        // ListViewType to tell the source list from the target list.
        ActiveListView.ListViewType = VMOutputFormat.ListViewType.Active;
        AvailableListView.ListViewType = VMOutputFormat.ListViewType.Available;
    }

    /// <summary>
    /// Opens the popup that matches the field type: Double uses PopupVisibility, while Object (the
    /// list fields) and CustomText have their own popups; other types do nothing. The field goes
    /// into DragDataField because the Confirm handlers edit that value.
    /// </summary>
    private void ActiveDataFieldCardMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        var dataField = ((DataFieldCard)sender).DataField;
        if (dataField.Type == DataField.FieldType.Double)
        {
            viewModel.DragDataField.Unboxed = dataField;
            viewModel.PopupVisibility.Unboxed = Visibility.Visible;
        }

        if (dataField.Type == DataField.FieldType.Object)
        {
            viewModel.DragDataField.Unboxed = dataField;
            viewModel.DeterminationPopupVisibility.Unboxed = Visibility.Visible;
        }
        if (dataField.Type == DataField.FieldType.CustomText)
        {
            viewModel.DragDataField.Unboxed = dataField;
            viewModel.MetaDataPopupVisibility.Unboxed = Visibility.Visible;
        }
    }

    /// <summary>
    /// DecimalPlaces holds significant figures (1 to 20) when SigFigSelector is checked and
    /// decimals (0 to 20) otherwise, so 0 passes as decimals but fails as significant figures. On
    /// bad input the error is shown and the popups stay open. On success all popups close and the
    /// error clears.
    /// </summary>
    private void ConfirmButtonClick(object sender, RoutedEventArgs e)
    {
        var decimalsText = txtDecimals.Text;

        if (SigFigSelector.IsChecked.Value)
        {
            if (Int32.TryParse(decimalsText, out var sigFigs) && sigFigs <= 20 && sigFigs >= 1)
            {
                viewModel.DragDataField.Unboxed.DecimalPlaces = sigFigs;
            }
            else
            {
                viewModel.ModifyDataFieldError.Unboxed = "Significant figures must be a number between 1 and 20.";
                return;
            }
        }
        else
        {
            if (Int32.TryParse(decimalsText, out var decimals) && decimals <= 20 && decimals >= 0)
            {
                viewModel.DragDataField.Unboxed.DecimalPlaces = decimals;
            }
            else
            {
                viewModel.ModifyDataFieldError.Unboxed = "Decimals must be a number between 0 and 20.";
                return;
            }
        }
        if(viewModel.ModifyDataField(viewModel.DragDataField.Unboxed))
        {
            viewModel.DeterminationPopupVisibility.Unboxed = Visibility.Hidden;
            viewModel.PopupVisibility.Unboxed = Visibility.Hidden;
            viewModel.MetaDataPopupVisibility.Unboxed = Visibility.Hidden;
            viewModel.ModifyDataFieldError.Unboxed = "";
        }
        else
        {
            viewModel.ModifyDataFieldError.Unboxed = "Could Not modify data field.";
        }

    }

    /// <summary>
    /// Accepts 1 to 20 determinations. On success it hides the determinations and metadata popups
    /// but sets PopupVisibility to Visible, so the user lands on that popup next.
    /// </summary>
    private void ConfirmDeterminationsButtonClick(object sender, RoutedEventArgs e)
    {
        var txt = txtDeterminations.Text;

        if (Int32.TryParse(txt, out var num) && num <= 20 && num >= 1)
        {
            viewModel.DragDataField.Unboxed.Determinations = num;
        }
        else
        {
            viewModel.ModifyDataFieldError.Unboxed = "Determinations must be a number between 1 and 20.";
            return;
        }

        if (viewModel.ModifyDataField(viewModel.DragDataField.Unboxed))
        {
            viewModel.DeterminationPopupVisibility.Unboxed = Visibility.Hidden;
            viewModel.PopupVisibility.Unboxed = Visibility.Visible;
            viewModel.MetaDataPopupVisibility.Unboxed = Visibility.Hidden;
            viewModel.ModifyDataFieldError.Unboxed = "";
        }
        else
        {
            viewModel.ModifyDataFieldError.Unboxed = "Could Not modify data field.";
        }
    }
    /// <summary>
    /// The metadata text is stored as typed, even when empty, with no range check.
    /// </summary>
    private void ConfirmMetaDataButtonClick(object sender, RoutedEventArgs e)
    {
        var txt = txtMetaData.Text;
        viewModel.DragDataField.Unboxed.MetaData = txt;
        if (viewModel.ModifyDataField(viewModel.DragDataField.Unboxed))
        {
            viewModel.DeterminationPopupVisibility.Unboxed = Visibility.Hidden;
            viewModel.PopupVisibility.Unboxed = Visibility.Hidden;
            viewModel.MetaDataPopupVisibility.Unboxed = Visibility.Hidden;
            viewModel.ModifyDataFieldError.Unboxed = "";
        }
        else
        {
            viewModel.ModifyDataFieldError.Unboxed = "Could Not modify data field.";
        }
    }

    /// <summary>
    /// Turns the pointer position into a drop index and passes it, with the dragged field, to
    /// MoveDataField or InsertDataField. It returns that operation's result.
    /// </summary>
    private bool AlterListItem(Point currentPos, Func<int, DataField, bool> actionOnListItem)
    {
        var dropTarget = GetClosestDataFieldCard(currentPos);
        var dragItem = viewModel.DragDataField.Unboxed;
        var dropIndex = FindIndex(dropTarget);
        return actionOnListItem(dropIndex, dragItem);
    }

    private void DelimiterLostFocus(object sender, RoutedEventArgs e)
    {
        viewModel.UpdateDelimiter();
    }

    /// <summary>
    /// Finds the card under the point. If there is none, it steps left by DragCard.MinWidth and
    /// retries until the next step would reach an X of zero or less, then returns null. With a
    /// width of 100 and an X of 250, it checks 250, 150 and 50 and then returns null, so a drop in
    /// the gap to the right of a card still finds that card.
    /// </summary>
    private DataFieldCard? GetClosestDataFieldCard(Point currentPos)
    {
        var dropTarget = VisualTreeUtilities.GetObjectDataFromPoint<DataFieldCard>(this, currentPos);
        var closerToLefOfCard = new Point(currentPos.X - DragCard.MinWidth, currentPos.Y);
        bool dropLeft = closerToLefOfCard.X <= 0;

        if (dropTarget is null)
        {
            if (!dropLeft)
                return GetClosestDataFieldCard(closerToLefOfCard);
            dropTarget = null;
        }

        return dropTarget;
    }

    /// <summary>
    /// Matches the card to ActiveDataFields by field name. A drop on the left of the card at index
    /// 2 gives 2, and a drop on its right gives 3. No card or no match gives Count, which appends
    /// at the end.
    /// </summary>
    private int FindIndex(DataFieldCard? dataFieldCard)
    {

        if (dataFieldCard is null)
            return viewModel.ActiveDataFields.Count;

        var name = dataFieldCard.DataField.Name;

        for (int i = 0; i < viewModel.ActiveDataFields.Count; ++i)
        {
            
            if (viewModel.ActiveDataFields[i].Name == name)
            {
                if (dataFieldCard.IsOverLeft is false)
                    return i + 1;
                else
                    return i;
            }
        }

        return viewModel.ActiveDataFields.Count;
    }
    /// <summary>
    /// Lets the user choose the network CSV path. Overwrite prompting is off because this handler
    /// writes no file.
    /// </summary>
    private void NetworkFileLocationButtonClick(object sender, RoutedEventArgs e)
    {
        var fileName = viewModel.NetworkFileName.Unboxed;

        using System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog()
        {
            FileName = fileName,
            InitialDirectory = System.IO.Path.GetDirectoryName(fileName),
            DefaultExt = "csv",
            Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
            OverwritePrompt = false,
        };

        var result = dialog.ShowDialog();

        // Process save file dialog box results
        if (result == System.Windows.Forms.DialogResult.OK)
        {
            try
            {
                // The chosen path is stored after ModifyNetworkPathIfNecessary and saved with
                // UpdateNetworkFileName; any exception is logged and shown in a message box.
                var modifiedPath = NetworkUtilities.ModifyNetworkPathIfNecessary(dialog.FileName);
                viewModel.NetworkFileName.Unboxed = modifiedPath;
                viewModel.UpdateNetworkFileName();
            }
            catch (Exception ex)
            {
                Cannonlog.Log.Error($"Could not set the file location.\n{ex}");
                System.Windows.MessageBox.Show("Error saving the csv.");
                return;
            }
        }
    }

    private void NetworkFileNameLostFocus(object sender, RoutedEventArgs e)
    {
        viewModel.UpdateNetworkFileName();
    }

    /// <summary>
    /// Runs whenever the page is shown or hidden, closing every popup and clearing the error so
    /// that a popup left open is not shown again later.
    /// </summary>
    private void OutputFormatPageIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        viewModel.DeterminationPopupVisibility.Unboxed = Visibility.Hidden;
        viewModel.PopupVisibility.Unboxed = Visibility.Hidden;
        viewModel.MetaDataPopupVisibility.Unboxed = Visibility.Hidden;
        viewModel.ModifyDataFieldError.Unboxed = "";
    }

    private void PopupCloseButtonClick(object sender, RoutedEventArgs e)
    {
        viewModel.PopupVisibility.Unboxed = Visibility.Hidden;
        viewModel.DeterminationPopupVisibility.Unboxed = Visibility.Hidden;
        viewModel.MetaDataPopupVisibility.Unboxed = Visibility.Hidden;
        viewModel.ModifyDataFieldError.Unboxed = "";
    }

    /// <summary>
    /// The header setting goes to the view model as soon as the checkbox changes.
    /// </summary>
    private void ShowHeadersChecked(object sender, RoutedEventArgs e)
    {
        viewModel.UpdateShowHeaders(true);
    }

    private void ShowHeadersUnchecked(object sender, RoutedEventArgs e)
    {
        viewModel.UpdateShowHeaders(false);
    }

    #region Click and Drag

    private void AvailableDataFieldCardMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Remove the available data field card from view
        // place it in the active box view in the last position

        var dataField = ((DataFieldCard)sender).DataField;
        // Using Count as the index appends the field, the same index FindIndex returns for a drop
        // on empty space.
        var dropIndex = viewModel.ActiveDataFields.Count;
        viewModel.InsertDataField(dropIndex, dataField);
            
    }

    /// <summary>
    /// Starts a possible drag only when the press lands on a card. It records the card's field, its
    /// list and the press position, but shows nothing until the mouse has moved far enough.
    /// </summary>
    private void CanvasPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        var currentPos = e.GetPosition(this);

        var dragTarget = VisualTreeUtilities.GetObjectDataFromPoint<DataFieldCard>((UIElement)sender, currentPos);

        if (dragTarget is null)
            return;

        var dataFieldListView = VisualTreeUtilities.GetObjectDataFromPoint<DataFieldListView>((UIElement)sender, currentPos);

        viewModel.DragListViewSource.Unboxed = dataFieldListView.ListViewType;

        viewModel.DragDataField.Unboxed = dragTarget.DataField;

        clickPos = currentPos;

        isStartDrag = true;
    }

    private void CanvasPreviewMouseMove(object sender, MouseEventArgs e)
    {
        Point currentPos = e.GetPosition(this);
        // The floating card follows every move, so it is already in place when it becomes visible.
        viewModel.DragCardPosition.Unboxed = currentPos;

        if (e.LeftButton == MouseButtonState.Pressed && isStartDrag == true)
        {
            Point offset = new Point(
                            Math.Abs(clickPos.X - currentPos.X),
                            Math.Abs(clickPos.Y - currentPos.Y));

            // Movement on either axis past the system minimum starts the drag. With a threshold of
            // 4, moving from (100,100) to (105,101) qualifies.
            if (offset.X > SystemParameters.MinimumHorizontalDragDistance ||
                    (offset.Y > SystemParameters.MinimumVerticalDragDistance))
            {
                viewModel.DragCardVisibility.Unboxed = Visibility.Visible;
                viewModel.IsDragging.Unboxed = true;
                isStartDrag = false;
            }
        }
    }

    /// <summary>
    /// Always hides the drag card and cancels any pending drag, so a plain click ends here. A real
    /// drop finds the list under the pointer and moves, inserts or removes the field, and a false
    /// result is logged.
    /// </summary>
    private void CanvasPreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        var currentPos = e.GetPosition(this);

        viewModel.DragCardVisibility.Unboxed = Visibility.Collapsed;
        isStartDrag=false;


        if (viewModel.IsDragging.Unboxed is false)
            return;

        viewModel.IsDragging.Unboxed = false;


        bool success = false;

        var dragSourceListView = viewModel.DragListViewSource.Unboxed;

        var dropTargetListView = VisualTreeUtilities.GetObjectDataFromPoint<DataFieldListView>(this, currentPos);


        // We are dragging an active data field to the available list
        if (dropTargetListView is null && dragSourceListView == VMOutputFormat.ListViewType.Active)
        {
            var dataField = viewModel.DragDataField.Unboxed;
            success = viewModel.RemoveDataField(dataField);
        }

        // A drop outside every list view stops here, after the removal above when the source was
        // the active list.
        if (dropTargetListView is null)
            return;

        var dragTargetListView = dropTargetListView.ListViewType;


        // We are dragging into the active view
        //      Two cases:
        //          1) Our drag source is from within the active view (Move)
        //          2) Our drag source is from the available view      (Insert)
        if (dragTargetListView == VMOutputFormat.ListViewType.Active)
        {
            if(dragSourceListView == VMOutputFormat.ListViewType.Active)
                // This is a move
                success = AlterListItem(currentPos, viewModel.MoveDataField);
            if (dragSourceListView == VMOutputFormat.ListViewType.Available)
                // This is an Insert
                success = AlterListItem(currentPos, viewModel.InsertDataField);
        }

        // We are dragging an active data field to the available list
        if (dragTargetListView == VMOutputFormat.ListViewType.Available && dragSourceListView == VMOutputFormat.ListViewType.Active)
        {
            var dataField = viewModel.DragDataField.Unboxed;
            success = viewModel.RemoveDataField(dataField);
        }

        if (success is false)
        {
            Log.Error("Failed to alter the list.");
        }

    }

    #endregion
    /// <summary>
    /// A change of instrument reaches the view model immediately.
    /// </summary>
    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        viewModel.UpdateInstrumentType();
    }
}
