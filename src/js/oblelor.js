// Site script of the public pages.

// Puts the product in the cart (ajax/cart/add); a product out of stock asks first.
function addToCart(id, button, outOfStock) {
    if (outOfStock && !confirm(button && button.title ? button.title : 'En rupture de stock')) {
        return false;
    }
    var request = new XMLHttpRequest();
    request.open('POST', '/ajax/cart/add?id=' + encodeURIComponent(id) + '&qty=1');
    request.onload = function () {
        var answer = JSON.parse(request.responseText || '{}');
        if (request.status !== 200) {
            alert(answer.Error || request.statusText);
            return;
        }
        var count = document.getElementById('cartCount');
        if (count) {
            count.textContent = answer.NbItems;
        }
        if (button) {
            button.classList.add('added');
        }
    };
    request.send();
    return false;
}

// A product card's thumbnail, clicked: the card's main picture shows the thumbnail's larger picture
// (data-hi-rez, else its own), and the thumbnail takes the main picture in its place.
function swapImageWithParent(thumbnail) {
    for (var parent = thumbnail.parentNode; parent && parent.querySelector; parent = parent.parentNode) {
        var primary = parent.querySelector('.product-image-primary');
        if (primary) {
            var picture = thumbnail.getAttribute('data-hi-rez') || thumbnail.src;
            thumbnail.setAttribute('data-hi-rez', primary.src);
            thumbnail.src = primary.src;
            primary.src = picture;
            return;
        }
    }
}
