// The web remote's page: calls ValneVelHub's methods and shows what its callbacks send, through
// SignalR's JavaScript client (jquery.signalR, long polling). `$` stays the page's own element
// lookup, so jQuery is reached as `jQuery`.
var hub = (function () {
  var connection = jQuery.hubConnection(), proxy = connection.createHubProxy('ValneVelHub');
  function start() {
    return connection.start({ transport: 'longPolling' }).done(function () { if (hub.onstart) hub.onstart(); });
  }
  // A failed start ends disconnected too; the page tries again.
  connection.disconnected(function () { setTimeout(start, 3000); });
  return {
    on: function (method, handler) { proxy.on(method, handler); },
    call: function () { return proxy.invoke.apply(proxy, arguments); },
    start: start
  };
})();

var Action = { Add: 0, Request: 1, Play: 2, PlayNext: 3, CancelRequest: 4, NowPlayingPlay: 5, NowPlayingPlayNext: 6, NowPlayingRemove: 7 };
var requestListId = localStorage.getItem('requestListId');
if (!requestListId) {
  requestListId = Math.random().toString(36).slice(2, 10);
  localStorage.setItem('requestListId', requestListId);
}
var browsing = null;  // what the list shows: {kind, type, page, pageIndex}

function $(id) { return document.getElementById(id); }
function el(tag, text, parent) {
  var e = document.createElement(tag);
  if (text !== undefined) e.textContent = text;
  if (parent) parent.appendChild(e);
  return e;
}
function button(text, parent, onclick) { var b = el('button', text, parent); b.onclick = onclick; return b; }
function link(text, parent, onclick) { var a = el('a', text, parent); a.onclick = onclick; return a; }
// A thumbnail; where thumbnails can't be made (WPF imaging, e.g. not under Mono) the full-size image.
function showCover(img, src) {
  img.hidden = !src;
  img.onerror = function () { img.onerror = null; img.src = src.replace('Thumbnail?', '?'); };
  if (src) img.src = src;
}
function songText(t) { return t ? t.Name + ' - ' + t.ArtistName + ' (' + t.AlbumTitle + ')' : '-'; }
function showList(title, kind) {
  $('listTitle').textContent = title;
  $('list').innerHTML = '';
  return el('ul', undefined, $('list'));
}
function trackItem(list, t) {
  var li = el('li', t.Name + ' - ' + t.ArtistName + ' ' + t.SongDuration + ' ', list);
  if (t.IsPlaying) li.className = 'playing';
  button('Request', li, function () { hub.call('DoTrackAction', Action.Request, t.AlbumId, t.Number, requestListId); });
  button('Play', li, function () { hub.call('DoTrackAction', Action.Play, t.AlbumId, t.Number, requestListId); });
  button('Next', li, function () { hub.call('DoTrackAction', Action.PlayNext, t.AlbumId, t.Number, requestListId); });
  button('Add', li, function () { hub.call('DoTrackAction', Action.Add, t.AlbumId, t.Number, requestListId); });
}
function albumItem(list, a) {
  if (a.InsertHeader && browsing && browsing.kind === 'albums') el('h3', (a.AlbumTitle || ' ')[0], list).className = 'header';
  var li = el('li', undefined, list);
  showCover(el('img', undefined, li), a.ThumbnailFile);
  link(a.AlbumTitle + ' - ' + a.ArtistName, li, function () { openAlbum(a); });
  el('span', ' ', li);
  button('Play', li, function () { hub.call('DoAlbumAction', Action.Play, +a.Reference); });
  button('Next', li, function () { hub.call('DoAlbumAction', Action.PlayNext, +a.Reference); });
  button('Add', li, function () { hub.call('DoAlbumAction', Action.Add, +a.Reference); });
}
function pageItem(list, p) {
  var li = el('li', undefined, list);
  link(p.PageName, li, function () { openPage(p.CollectionTypeName, p.PageName); });
  el('span', ' ' + (p.InfoText || ''), li);
}
function browse() {
  var type = $('collectionType').value;
  browsing = { kind: 'pages', type: type, list: showList(type) };
  hub.call('RequestPages', encodeURIComponent(type), 0);
}
function openPage(type, page) {
  browsing = { kind: 'albums', type: type, page: page, list: showList(type + ': ' + page) };
  hub.call('RequestAlbums', encodeURIComponent(type), encodeURIComponent(page), '', 0);
}
// The player's playlists (not the guests' request lists), from the module.
function showPlaylists() {
  var list = showList('Playlists');
  browsing = { kind: 'playlists', list: list };
  fetch('/Playlists').then(function (r) { return r.json(); }).then(function (view) {
    view.playlists.forEach(function (p) {
      var li = el('li', undefined, list);
      link(p.playlistName, li, function () { openPlaylist(p); });
      el('span', ' ' + p.trackCount + ' tracks ', li);
      button('Play', li, function () { hub.call('DoPlaylistAction', Action.Play, +p.reference); });
    });
  });
}
function openPlaylist(p) {
  browsing = { kind: 'tracks', list: showList(p.playlistName) };
  var bar = el('div');
  $('list').insertBefore(bar, browsing.list);
  var filter = el('input', undefined, bar);
  filter.placeholder = 'Filter';
  filter.onchange = function () { hub.call('RequestPlaylistTracks', +p.reference, filter.value); };
  button('Play playlist', bar, function () { hub.call('DoPlaylistAction', Action.Play, +p.reference); });
  hub.call('RequestPlaylistTracks', +p.reference, '');
}
function openAlbum(a) {
  browsing = { kind: 'tracks', list: showList(a.AlbumTitle + ' - ' + a.ArtistName) };
  hub.call('RequestAlbumTracks', +a.Reference, '');
}

hub.on('ShowPages', function (pageIndex, pages) {
  if (!browsing || browsing.kind !== 'pages') return;
  pages.forEach(function (p) { pageItem(browsing.list, p); });
  if (pages.length === 100) hub.call('RequestPages', encodeURIComponent(browsing.type), pageIndex + 1);
});
hub.on('ShowAlbums', function (pageIndex, albums) {
  if (!browsing || browsing.kind !== 'albums') return;
  albums.forEach(function (a) { albumItem(browsing.list, a); });
  if (albums.length === 100) hub.call('RequestAlbums', encodeURIComponent(browsing.type), encodeURIComponent(browsing.page), '', pageIndex + 1);
});
hub.on('ShowTracks', function (pageIndex, tracks, listResult) {
  if (!browsing || browsing.kind !== 'tracks') return;
  if (listResult !== 2) browsing.list.innerHTML = '';  // 2: the rest of a list already shown
  tracks.forEach(function (t) { trackItem(browsing.list, t); });
});
hub.on('ShowSearchResults', function (result) {
  browsing = { kind: 'search', list: showList('Search: ' + $('searchText').value) };
  result.CategoryList.forEach(function (p) { pageItem(browsing.list, p); });
  result.AlbumList.forEach(function (a) { albumItem(browsing.list, a); });
  result.TrackList.forEach(function (t) { trackItem(browsing.list, t); });
});
hub.on('SongInfo', function (t) {
  $('song').textContent = songText(t);
  showCover($('songCover'), t && t.ThumbnailFile);
  var m = t && /^(\d+):(\d+)$/.exec(t.SongDuration);
  if (m) $('position').max = +m[1] * 60 + +m[2];
});
hub.on('NextSongInfo', function (t) { $('nextSong').textContent = songText(t); });
hub.on('Position', function (position, text) { $('position').value = position; $('positionText').textContent = text; });
hub.on('UpdatePlayState', function (s) {
  $('state').textContent = (s.IsPlaying ? 'Playing' : 'Paused') + (s.IsShuffleActive ? ', shuffle' : '') + (s.RepeatState ? ', repeat' : '');
});
hub.on('UpdateButtonState', function (prev, next, playPause) {
  $('prev').disabled = !prev; $('next').disabled = !next; $('skip').disabled = !next; $('playPause').disabled = !playPause;
});
hub.on('UpdatePlaylist', function (playlist) {
  var list = $('nowPlaying');
  list.innerHTML = '';
  playlist.TrackList.forEach(function (t, i) {
    var li = el('li', songText(t) + ' ', list);
    if (t.IsPlaying) li.className = 'playing';
    button('Play', li, function () { hub.call('DoPlaylistTrackAction', Action.NowPlayingPlay, i); });
    button('Next', li, function () { hub.call('DoPlaylistTrackAction', Action.NowPlayingPlayNext, i); });
    button('Remove', li, function () { hub.call('DoPlaylistTrackAction', Action.NowPlayingRemove, i); });
  });
});
hub.on('UpdateRequestList', function (playlist) {
  if (playlist.RequestListId !== requestListId) return;
  var list = $('requests');
  list.innerHTML = '';
  playlist.TrackList.forEach(function (t) {
    var li = el('li', songText(t) + ' ', list);
    button('Cancel', li, function () { hub.call('DoTrackAction', Action.CancelRequest, t.AlbumId, t.Number, requestListId); });
  });
});
hub.on('ShowFeedback', function (text) { $('feedback').textContent = text; });

$('prev').onclick = function () { hub.call('PrevTrack'); };
$('playPause').onclick = function () { hub.call('PlayPauseTrack'); };
$('next').onclick = function () { hub.call('NextTrack'); };
$('skip').onclick = function () { hub.call('SkipNext'); };
$('shuffle').onclick = function () { hub.call('ShuffleToggle'); };
$('repeat').onclick = function () { hub.call('RepeatToggle'); };
$('position').onchange = function () { hub.call('Reposition', +$('position').value); };
$('browse').onclick = browse;
$('playlists').onclick = showPlaylists;
$('search').onclick = function () { hub.call('ExecuteSearch', $('searchText').value, 20); };
hub.onstart = function () {
  hub.call('RequestCurrentStatus');
  hub.call('RequestRequestList', requestListId);
  browse();
};
hub.start();
