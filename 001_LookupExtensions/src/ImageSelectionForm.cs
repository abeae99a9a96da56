/*
 * Modal dialog that fetches an artist's image list from artistLookup in pages of maxImageCount and
 * downloads the images one at a time on a background worker. It shows a square thumbnail with a
 * checkbox for each image. Control passes in a chain: pageLoader fills imagesReadFromPage, and its
 * completed handler starts thumbnailLoader, whose completed handler appends the image to
 * ArtistInfo.ImageDataList and restarts the worker until the page is used up. The view can be
 * rebuilt from that list under a size filter and a hide-known option. On OK the checkbox states
 * are written back to each ImageData.Use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LookupExtensions
{
  [ComVisible(false)]
  public class ImageSelectionForm : Form
  {
    private ArtistLookup artistLookup;
    /// <summary>
    /// Page size requested from GetArtistImagesList. A page that returns fewer items than this is
    /// taken as the last one.
    /// </summary>
    private const int maxImageCount = 50;
    /// <summary>
    /// Assigned through the out parameter on the pageLoader thread and then read by index, one
    /// entry per thumbnailLoader run.
    /// </summary>
    private List<ImageData> imagesReadFromPage;

    /// <summary>
    /// Page number passed to GetArtistImagesList. It starts at 0 and only Get More increases it.
    /// </summary>
    private int currentPage = 0;
    private bool allImagesRead = false;
    /// <summary>
    /// Keeps an OK press across a close that was cancelled to wait for a worker. The worker's
    /// completed handler calls Close() again without OK, and this flag lets the OK branch restore
    /// it.
    /// </summary>
    private bool okPressed = false;
    private int thumbnailsLoaded = 0;
    /// <summary>
    /// Index in imagesReadFromPage of the next image to download. LoadImages resets it to 0 for
    /// each page.
    /// </summary>
    private int imagesReadIndex = 0;
    private int totalImagesExpected = 0;

    /// <summary>
    /// Defaults only. Load replaces them with the saved preferences.
    /// </summary>
    private int minImageWidth = 400;
    private int minImageHeight = 400;

    private ListView imagesListView;
    private ImageList imageListPics;
    private Button btnCheckAll;
    private Button btnUncheckAll;
    private Button btnOK;
    private Button btnCancel;
    private Label lblNote;
    private BackgroundWorker pageLoader;
    private Label lblProgress;
    private Button btnGetMore;
    private BackgroundWorker thumbnailLoader;
    private TextBox txtMinImageHeight;
    private Label lblMinHeight;
    private Label lblDoublePictures;
    private Label lblMinWidth;
    private TextBox txtMinImageWidth;
    private ComboBox cbxFilter;
    private Label lblImagesShown;
    private CheckBox chkHideWhenInCollection;
    private IContainer components = null;

    public ImageSelectionForm()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The designer constructor builds the controls. This one also stores the lookup, which every
    /// loader and the viewer read.
    /// </summary>
    public ImageSelectionForm(ArtistLookup artistLookup) : this()
    {
      this.artistLookup = artistLookup;
    }

    private void buttonCheckAll_Click(object sender, EventArgs e)
    {
      for (int i = 0; i < imagesListView.Items.Count; i++)
        imagesListView.Items[i].Checked = true;
    }

    private void btnUncheckAll_Click(object sender, EventArgs e)
    {
      for (int i = 0; i < imagesListView.Items.Count; i++)
        imagesListView.Items[i].Checked = false;
    }

    /// <summary>
    /// A busy worker is cancelled and the close is refused. That worker's completed handler sees
    /// Cancelled and calls Close() again, so the OK handling runs only when both workers are idle.
    /// For example, pressing OK during a download sets okPressed, cancels the download, and
    /// finishes closing after that image returns.
    /// </summary>
    private void ImageSelectionForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (DialogResult == DialogResult.OK)
        okPressed = true;
      if (pageLoader.IsBusy)
      {
        pageLoader.CancelAsync();
        e.Cancel = true;
        return;
      }
      if (thumbnailLoader.IsBusy)
      {
        thumbnailLoader.CancelAsync();
        e.Cancel = true;
        return;
      }
      if (okPressed)
      {
        DialogResult = DialogResult.OK;
        ApplyCheckedImages();
        bool anyMarked = false;
        // This checks every downloaded image, including images hidden by the filter, which keep
        // their last Use value.
        foreach (ImageData imageData in artistLookup.ArtistInfo.ImageDataList)
        {
          if (imageData.Use)
          {
            anyMarked = true;
            break;
          }
        }
        // If no image is marked, the user is asked to confirm. Choosing Cancel keeps the dialog
        // open and forgets the OK, so a later Cancel or close is not taken as OK.
        if (!anyMarked && MessageBox.Show("Not any image is marked, no images will be added.", "Artist Images", MessageBoxButtons.OKCancel) != DialogResult.OK)
        {
          e.Cancel = true;
          okPressed = false;
        }
      }
    }

    /// <summary>
    /// Copies each visible item's checkbox into its ImageData, reached through Tag. Images not in
    /// the list keep their previous Use, so hiding an image does not unmark it.
    /// </summary>
    private void ApplyCheckedImages()
    {
      for (int index = 0; index < imagesListView.Items.Count; ++index)
        ((ImageData) imagesListView.Items[index].Tag).Use = imagesListView.Items[index].Checked;
    }
    /// <summary>
    /// Setting SelectedIndex can raise SelectedIndexChanged and fill the viewer. The lists are
    /// therefore cleared afterwards, before the first page is requested.
    /// </summary>
    private void ImageSelectionForm_Load(object sender, EventArgs e)
    {
      cbxFilter.SelectedIndex = LookupPreferences.Instance.FormSettingFilter;
      minImageWidth = LookupPreferences.Instance.FormSettingMinImageWidth;
      minImageHeight = LookupPreferences.Instance.FormSettingMinImageHeight;
      Left = LookupPreferences.Instance.FormSettingLeft;
      Top = LookupPreferences.Instance.FormSettingTop;
      Width = LookupPreferences.Instance.FormSettingWidth;
      Height = LookupPreferences.Instance.FormSettingHeight;
      chkHideWhenInCollection.Checked = LookupPreferences.Instance.FormSettingHideWhenInCollection;
      txtMinImageWidth.Text = minImageWidth.ToString();
      txtMinImageHeight.Text = minImageHeight.ToString();
      btnGetMore.Text = string.Format("Get Next {0}", maxImageCount);
      lblImagesShown.Text = string.Empty;
      lblDoublePictures.Visible = false;
      imageListPics.Images.Clear();
      imagesListView.Items.Clear();
      thumbnailsLoaded = 0;
      HideShowElements();
      LoadImages();
    }

    /// <summary>
    /// Stores the layout and filter for the next opening. The minimum sizes hold the last values
    /// that passed validation.
    /// </summary>
    private void ImageSelectionForm_FormClosed(object sender, FormClosedEventArgs e)
    {
      LookupPreferences.Instance.FormSettingFilter = cbxFilter.SelectedIndex;
      LookupPreferences.Instance.FormSettingMinImageWidth = minImageWidth;
      LookupPreferences.Instance.FormSettingMinImageHeight = minImageHeight;
      LookupPreferences.Instance.FormSettingLeft = Left;
      LookupPreferences.Instance.FormSettingTop = Top;
      LookupPreferences.Instance.FormSettingWidth = Width;
      LookupPreferences.Instance.FormSettingHeight = Height;
      LookupPreferences.Instance.FormSettingHideWhenInCollection = chkHideWhenInCollection.Checked;
    }

    /// <summary>
    /// Get More stays disabled until the last image of the new page has been processed.
    /// </summary>
    private void LoadImages()
    {
      imagesReadIndex = 0;
      btnGetMore.Enabled = false;
      pageLoader.RunWorkerAsync();
    }

    /// <summary>
    /// Runs on a worker thread. A result of -1 is treated as failure. Any other count below
    /// maxImageCount ends paging; for example, 37 returned images make this the last page.
    /// Cancellation is checked only after the request returns.
    /// </summary>
    private void pageLoader_DoWork(object sender, DoWorkEventArgs e)
    {
      pageLoader.ReportProgress(0, "Contacting ...");
      int total = 0;
      int count = artistLookup.GetArtistImagesList(currentPage, maxImageCount, out imagesReadFromPage, false, ref total);
      if (count != -1)
      {
        if (count < maxImageCount)
          allImagesRead = true;
      }
      else
        pageLoader.ReportProgress(0, "Failed.");
      if (!pageLoader.CancellationPending)
        return;
      e.Cancel = true;
    }

    private void pageLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (e.Cancelled)
      {
        Close();
      }
      else
      {
        // The sum is used only in the "of N" progress text.
        totalImagesExpected = artistLookup.ArtistInfo.ImageCount + imagesReadFromPage.Count;
        // This runs even for an empty page. In that case the worker downloads nothing, and its
        // completed handler re-enables Get More at once.
        thumbnailLoader.RunWorkerAsync();
      }
    }

    /// <summary>
    /// Downloads exactly one image per run. The thumbnail reference is preferred, and the full
    /// reference is used when it is empty. The stream is stored on the ImageData for the UI thread
    /// to decode.
    /// </summary>
    private void thumbnailLoader_DoWork(object sender, DoWorkEventArgs e)
    {
      thumbnailLoader.ReportProgress(0, string.Format("Loading image {0} of {1}...", thumbnailsLoaded + 1, totalImagesExpected));
      if (imagesReadFromPage.Count > 0)
      {
        ImageData imageData = imagesReadFromPage[imagesReadIndex];
        string reference = imageData.ReferenceThumbnail;
        if (string.IsNullOrEmpty(reference))
          reference = imageData.Reference;
        imageData.ImageStream = artistLookup.HttpRequestHelper.SaveWebImage(reference);
      }
      if (!thumbnailLoader.CancellationPending)
        return;
      e.Cancel = true;
    }

    /// <summary>
    /// Runs on the UI thread, so the list and view are changed only here. Restarting the worker per
    /// image lets each thumbnail appear at once and lets a close interrupt between images. With a
    /// 3-image page, the third run leaves the index at 3, equal to the count, and the page
    /// finishes.
    /// </summary>
    private void thumbnailLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (e.Cancelled)
      {
        Close();
      }
      else
      {
        if (imagesReadFromPage.Count > 0)
        {
          ImageData imageData = imagesReadFromPage[imagesReadIndex];
          artistLookup.ArtistInfo.ImageDataList.Add(imageData);
          AddImageToViewer(imageData);
          ++thumbnailsLoaded;
          ++imagesReadIndex;
        }
        if (imagesReadIndex < imagesReadFromPage.Count)
        {
          thumbnailLoader.RunWorkerAsync();
        }
        else
        {
          lblProgress.Text = string.Format("{0} images loaded", artistLookup.ArtistInfo.ImageDataList.Count);
          btnGetMore.Enabled = true;
        }
      }
    }

    private void AddImageToViewer(ImageData imageData)
    {
      // An image without a stream is skipped here, but it still counts as hidden in the label of
      // later rebuilds.
      if (imageData.ImageStream == null)
        return;
      Image original = null;
      // The full image is decoded for its size only when there is no thumbnail reference, because
      // a thumbnail stream does not carry the original's dimensions.
      if (string.IsNullOrEmpty(imageData.ReferenceThumbnail) && (imageData.OrgWidth == 0 || imageData.OrgHeight == 0))
      {
        original = Image.FromStream(imageData.ImageStream);
        imageData.OrgWidth = original.Width;
        imageData.OrgHeight = original.Height;
      }
      bool show = false;
      // 0 shows every image, 1 needs either side at the minimum, and 2 needs both. With a 400x400
      // minimum, a 500x300 image passes 1 and fails 2. Any other index hides it.
      switch (cbxFilter.SelectedIndex)
      {
        case 0:
          show = true;
          break;
        case 1:
          if (imageData.OrgWidth >= minImageWidth || imageData.OrgHeight >= minImageHeight)
          {
            show = true;
            break;
          }
          break;
        case 2:
          if (imageData.OrgWidth >= minImageWidth && imageData.OrgHeight >= minImageHeight)
          {
            show = true;
            break;
          }
          break;
      }
      if (chkHideWhenInCollection.Checked && imageData.KnownPic)
        show = false;
      if (show)
      {
        if (original == null)
          original = Image.FromStream(imageData.ImageStream);
        // Crops the top-left square of side min(width, height). An 800x600 image gives a 600x600
        // region at (0,0), which the ImageList then scales to its 126x126 size.
        int length = Math.Min(original.Width, original.Height);
        Rectangle srcRect = new Rectangle(0, 0, length, length);
        Bitmap originalBitmap = original as Bitmap;
        Bitmap image = new Bitmap(srcRect.Width, srcRect.Height);
        using (Graphics graphics = Graphics.FromImage(image))
          graphics.DrawImage(originalBitmap, new Rectangle(0, 0, image.Width, image.Height), srcRect, GraphicsUnit.Pixel);
        imageListPics.Images.Add(image);
        // The image index is the one just added. The caption shows the original size and marks
        // known pictures with [X].
        ListViewItem listViewItem = new ListViewItem(string.Format("{0} x {1}{2}", imageData.OrgWidth, imageData.OrgHeight, imageData.KnownPic ? " [X]" : ""), imageListPics.Images.Count - 1);
        listViewItem.Tag = imageData;
        listViewItem.Checked = imageData.Use;
        imagesListView.Items.Add(listViewItem);
        if (imageData.KnownPic)
          lblDoublePictures.Visible = true;
      }
      if (original != null)
      {
        original.Dispose();
        original = null;
      }
      // The hidden count covers filtered images and images that had no stream.
      lblImagesShown.Text = string.Format("Visible Images: {0}, Hidden Images: {1}", imagesListView.Items.Count, artistLookup.ArtistInfo.ImageDataList.Count - imagesListView.Items.Count);
    }

    /// <summary>
    /// Saves the current checks first, so rebuilding under a new filter does not lose them, and
    /// then passes every downloaded image through AddImageToViewer again.
    /// </summary>
    private void FillImageViewer()
    {
      ApplyCheckedImages();
      lblDoublePictures.Visible = false;
      imageListPics.Images.Clear();
      imagesListView.Items.Clear();
      foreach (ImageData imageData in artistLookup.ArtistInfo.ImageDataList)
        AddImageToViewer(imageData);
    }

    private void btnGetMore_Click(object sender, EventArgs e)
    {
      // Once the last page has arrived, this does nothing.
      if (allImagesRead)
        return;
      ++currentPage;
      LoadImages();
    }
    /// <summary>
    /// Shared by both workers. It runs on the UI thread, so it can set the label from the text each
    /// worker reports.
    /// </summary>
    private void ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      lblProgress.Text = (string) e.UserState;
    }
    /// <summary>
    /// The button's DialogResult closes the dialog, and FormClosing does the OK work.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
    }
    private void cbxFilter_SelectedIndexChanged(object sender, EventArgs e)
    {
      HideShowElements();
      FillImageViewer();
    }
    /// <summary>
    /// The size boxes and the count label are shown only for the filters that use them.
    /// </summary>
    private void HideShowElements()
    {
      if (cbxFilter.SelectedIndex == 0)
      {
        lblMinHeight.Visible = false;
        lblMinWidth.Visible = false;
        txtMinImageHeight.Visible = false;
        txtMinImageWidth.Visible = false;
        lblImagesShown.Visible = false;
      }
      else
      {
        lblMinHeight.Visible = true;
        lblMinWidth.Visible = true;
        txtMinImageHeight.Visible = true;
        txtMinImageWidth.Visible = true;
        lblImagesShown.Visible = true;
      }
    }
    /// <summary>
    /// Text that is not an integer cancels validation, which keeps focus in the box and leaves
    /// minImageWidth unchanged. Zero and negative values are accepted and make the width test
    /// always pass. Validated, and with it the rebuild, runs only after success.
    /// </summary>
    private void txtMinImageWidth_Validating(object sender, CancelEventArgs e)
    {
      int result;
      if (!int.TryParse(txtMinImageWidth.Text, out result))
        e.Cancel = true;
      else
        minImageWidth = result;
    }

    private void txtMinImageWidth_Validated(object sender, EventArgs e)
    {
      FillImageViewer();
    }

    /// <summary>
    /// Same rule for the height box: text that is not an integer is refused and the old minimum
    /// stays.
    /// </summary>
    private void txtMinHeight_Validating(object sender, CancelEventArgs e)
    {
      int result;
      if (!int.TryParse(txtMinImageHeight.Text, out result))
        e.Cancel = true;
      else
        minImageHeight = result;
    }

    private void txtMinImageHeight_Validated(object sender, EventArgs e)
    {
      FillImageViewer();
    }

    /// <summary>
    /// Rebuilds the view because the hide-known rule changed.
    /// </summary>
    private void chkHideWhenInCollection_CheckedChanged(object sender, EventArgs e)
    {
      FillImageViewer();
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.imagesListView = new System.Windows.Forms.ListView();
      this.imageListPics = new System.Windows.Forms.ImageList(this.components);
      this.btnCheckAll = new System.Windows.Forms.Button();
      this.btnUncheckAll = new System.Windows.Forms.Button();
      this.btnOK = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.lblNote = new System.Windows.Forms.Label();
      this.pageLoader = new System.ComponentModel.BackgroundWorker();
      this.lblProgress = new System.Windows.Forms.Label();
      this.btnGetMore = new System.Windows.Forms.Button();
      this.thumbnailLoader = new System.ComponentModel.BackgroundWorker();
      this.txtMinImageHeight = new System.Windows.Forms.TextBox();
      this.lblMinHeight = new System.Windows.Forms.Label();
      this.lblDoublePictures = new System.Windows.Forms.Label();
      this.lblMinWidth = new System.Windows.Forms.Label();
      this.txtMinImageWidth = new System.Windows.Forms.TextBox();
      this.cbxFilter = new System.Windows.Forms.ComboBox();
      this.lblImagesShown = new System.Windows.Forms.Label();
      this.chkHideWhenInCollection = new System.Windows.Forms.CheckBox();
      this.SuspendLayout();
      // 
      // imagesListView
      // 
      this.imagesListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.imagesListView.CheckBoxes = true;
      this.imagesListView.LargeImageList = this.imageListPics;
      this.imagesListView.Location = new System.Drawing.Point(12, 32);
      this.imagesListView.Name = "imagesListView";
      this.imagesListView.Size = new System.Drawing.Size(604, 352);
      this.imagesListView.TabIndex = 0;
      this.imagesListView.UseCompatibleStateImageBehavior = false;
      // 
      // imageListPics
      // 
      this.imageListPics.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
      this.imageListPics.ImageSize = new System.Drawing.Size(126, 126);
      this.imageListPics.TransparentColor = System.Drawing.Color.Transparent;
      // 
      // btnCheckAll
      // 
      this.btnCheckAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.btnCheckAll.Location = new System.Drawing.Point(460, 6);
      this.btnCheckAll.Name = "btnCheckAll";
      this.btnCheckAll.Size = new System.Drawing.Size(75, 20);
      this.btnCheckAll.TabIndex = 1;
      this.btnCheckAll.Text = "Mark All";
      this.btnCheckAll.UseVisualStyleBackColor = true;
      this.btnCheckAll.Click += new System.EventHandler(this.buttonCheckAll_Click);
      // 
      // btnUncheckAll
      // 
      this.btnUncheckAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.btnUncheckAll.Location = new System.Drawing.Point(541, 6);
      this.btnUncheckAll.Name = "btnUncheckAll";
      this.btnUncheckAll.Size = new System.Drawing.Size(75, 20);
      this.btnUncheckAll.TabIndex = 2;
      this.btnUncheckAll.Text = "Unmark All";
      this.btnUncheckAll.UseVisualStyleBackColor = true;
      this.btnUncheckAll.Click += new System.EventHandler(this.btnUncheckAll_Click);
      // 
      // btnOK
      // 
      this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnOK.Location = new System.Drawing.Point(460, 417);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(75, 23);
      this.btnOK.TabIndex = 4;
      this.btnOK.Text = "OK";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(541, 417);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.TabIndex = 5;
      this.btnCancel.Text = "Cancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // lblNote
      // 
      this.lblNote.AutoSize = true;
      this.lblNote.Location = new System.Drawing.Point(12, 7);
      this.lblNote.Name = "lblNote";
      this.lblNote.Size = new System.Drawing.Size(168, 13);
      this.lblNote.TabIndex = 6;
      this.lblNote.Text = "Mark the pictures you want to get.";
      // 
      // pageLoader
      // 
      this.pageLoader.WorkerReportsProgress = true;
      this.pageLoader.WorkerSupportsCancellation = true;
      this.pageLoader.DoWork += new System.ComponentModel.DoWorkEventHandler(pageLoader_DoWork);
      this.pageLoader.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.ProgressChanged);
      this.pageLoader.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(pageLoader_RunWorkerCompleted);
      // 
      // lblProgress
      // 
      this.lblProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.lblProgress.AutoSize = true;
      this.lblProgress.Location = new System.Drawing.Point(12, 423);
      this.lblProgress.Name = "lblProgress";
      this.lblProgress.Size = new System.Drawing.Size(47, 13);
      this.lblProgress.TabIndex = 9;
      this.lblProgress.Text = "progress";
      // 
      // btnGetMore
      // 
      this.btnGetMore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.btnGetMore.Location = new System.Drawing.Point(12, 390);
      this.btnGetMore.Name = "btnGetMore";
      this.btnGetMore.Size = new System.Drawing.Size(80, 23);
      this.btnGetMore.TabIndex = 8;
      this.btnGetMore.Text = "Get More";
      this.btnGetMore.UseVisualStyleBackColor = true;
      this.btnGetMore.Click += new System.EventHandler(this.btnGetMore_Click);
      // 
      // thumbnailLoader
      // 
      this.thumbnailLoader.WorkerReportsProgress = true;
      this.thumbnailLoader.WorkerSupportsCancellation = true;
      this.thumbnailLoader.DoWork += new System.ComponentModel.DoWorkEventHandler(this.thumbnailLoader_DoWork);
      this.thumbnailLoader.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.ProgressChanged);
      this.thumbnailLoader.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.thumbnailLoader_RunWorkerCompleted);
      // 
      // txtMinImageHeight
      // 
      this.txtMinImageHeight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.txtMinImageHeight.Location = new System.Drawing.Point(396, 391);
      this.txtMinImageHeight.Name = "txtMinImageHeight";
      this.txtMinImageHeight.Size = new System.Drawing.Size(47, 20);
      this.txtMinImageHeight.TabIndex = 12;
      this.txtMinImageHeight.Text = "400";
      this.txtMinImageHeight.Validating += new System.ComponentModel.CancelEventHandler(this.txtMinHeight_Validating);
      this.txtMinImageHeight.Validated += new System.EventHandler(this.txtMinImageHeight_Validated);
      // 
      // lblMinHeight
      // 
      this.lblMinHeight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.lblMinHeight.AutoSize = true;
      this.lblMinHeight.Location = new System.Drawing.Point(355, 394);
      this.lblMinHeight.Name = "lblMinHeight";
      this.lblMinHeight.Size = new System.Drawing.Size(38, 13);
      this.lblMinHeight.TabIndex = 13;
      this.lblMinHeight.Text = "Height";
      // 
      // lblDoublePictures
      // 
      this.lblDoublePictures.AutoSize = true;
      this.lblDoublePictures.ForeColor = System.Drawing.Color.Red;
      this.lblDoublePictures.Location = new System.Drawing.Point(186, 7);
      this.lblDoublePictures.Name = "lblDoublePictures";
      this.lblDoublePictures.Size = new System.Drawing.Size(261, 13);
      this.lblDoublePictures.TabIndex = 11;
      this.lblDoublePictures.Text = "Pictures marked with [X] are already in your collection.";
      // 
      // lblMinWidth
      // 
      this.lblMinWidth.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.lblMinWidth.AutoSize = true;
      this.lblMinWidth.Location = new System.Drawing.Point(265, 394);
      this.lblMinWidth.Name = "lblMinWidth";
      this.lblMinWidth.Size = new System.Drawing.Size(35, 13);
      this.lblMinWidth.TabIndex = 15;
      this.lblMinWidth.Text = "Width";
      // 
      // txtMinImageWidth
      // 
      this.txtMinImageWidth.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.txtMinImageWidth.Location = new System.Drawing.Point(302, 391);
      this.txtMinImageWidth.Name = "txtMinImageWidth";
      this.txtMinImageWidth.Size = new System.Drawing.Size(46, 20);
      this.txtMinImageWidth.TabIndex = 14;
      this.txtMinImageWidth.Text = "400";
      this.txtMinImageWidth.Validating += new System.ComponentModel.CancelEventHandler(this.txtMinImageWidth_Validating);
      this.txtMinImageWidth.Validated += new System.EventHandler(this.txtMinImageWidth_Validated);
      // 
      // cbxFilter
      // 
      this.cbxFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.cbxFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbxFilter.FormattingEnabled = true;
      this.cbxFilter.Items.AddRange(new object[] {
            "No Filter",
            "Minimum Width OR Height",
            "Minimum Width AND Height"});
      this.cbxFilter.Location = new System.Drawing.Point(107, 391);
      this.cbxFilter.Name = "cbxFilter";
      this.cbxFilter.Size = new System.Drawing.Size(153, 21);
      this.cbxFilter.TabIndex = 16;
      this.cbxFilter.SelectedIndexChanged += new System.EventHandler(this.cbxFilter_SelectedIndexChanged);
      // 
      // lblImagesShown
      // 
      this.lblImagesShown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.lblImagesShown.AutoSize = true;
      this.lblImagesShown.Location = new System.Drawing.Point(163, 423);
      this.lblImagesShown.Name = "lblImagesShown";
      this.lblImagesShown.Size = new System.Drawing.Size(47, 13);
      this.lblImagesShown.TabIndex = 17;
      this.lblImagesShown.Text = "progress";
      // 
      // chkHideWhenInCollection
      // 
      this.chkHideWhenInCollection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.chkHideWhenInCollection.AutoSize = true;
      this.chkHideWhenInCollection.Location = new System.Drawing.Point(455, 393);
      this.chkHideWhenInCollection.Name = "chkHideWhenInCollection";
      this.chkHideWhenInCollection.Size = new System.Drawing.Size(168, 17);
      this.chkHideWhenInCollection.TabIndex = 18;
      this.chkHideWhenInCollection.Text = "Hide images you already have";
      this.chkHideWhenInCollection.UseVisualStyleBackColor = true;
      this.chkHideWhenInCollection.CheckedChanged += new System.EventHandler(this.chkHideWhenInCollection_CheckedChanged);
      // 
      // ImageSelectionForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(624, 447);
      this.Controls.Add(this.chkHideWhenInCollection);
      this.Controls.Add(this.lblImagesShown);
      this.Controls.Add(this.cbxFilter);
      this.Controls.Add(this.lblMinWidth);
      this.Controls.Add(this.txtMinImageWidth);
      this.Controls.Add(this.lblMinHeight);
      this.Controls.Add(this.txtMinImageHeight);
      this.Controls.Add(this.lblDoublePictures);
      this.Controls.Add(this.lblProgress);
      this.Controls.Add(this.btnGetMore);
      this.Controls.Add(this.lblNote);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.Controls.Add(this.btnUncheckAll);
      this.Controls.Add(this.btnCheckAll);
      this.Controls.Add(this.imagesListView);
      this.MinimumSize = new System.Drawing.Size(640, 300);
      this.Name = "ImageSelectionForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Image Selection";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ImageSelectionForm_FormClosing);
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ImageSelectionForm_FormClosed);
      this.Load += new System.EventHandler(this.ImageSelectionForm_Load);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion
  }
}
